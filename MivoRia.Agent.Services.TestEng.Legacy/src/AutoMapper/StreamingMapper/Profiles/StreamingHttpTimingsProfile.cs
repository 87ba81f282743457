/*
 * Configures how a SyntheticNodeWaterfallMetric becomes a StreamingDataHttpTimings once this
 * profile is added to an AutoMapper configuration. Timing and byte members are copied from
 * same-named source members, and both version members are left out. Redirect time is passed on
 * only when it is positive.
 */
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.Profiles
{
    public class StreamingHttpTimingsProfile: Profile
    {
        /// <summary>
        /// The fixed name identifies this profile within a configuration; it does not change what
        /// gets mapped.
        /// </summary>
        public override string ProfileName
        {
            get { return "StreamingHttpTimingsProfile"; }
        }

        public StreamingHttpTimingsProfile()
        {
            // Ignore keeps Version and VersionForUnitTest from being written by the map, and stops
            // them counting as unmapped when the configuration is validated. RedirectTimeMSec is
            // filled from RedirectTimeMSecFull rather than from a same-named member: 350 stays
            // 350, while 0 or a negative value becomes null. The (int?) cast gives both branches
            // of the conditional one nullable type.
            CreateMap<SyntheticNodeWaterfallMetric, StreamingDataHttpTimings>()
                                                    .ForMember(dest => dest.Version, opt => opt.Ignore())
                                                    .ForMember(dest => dest.VersionForUnitTest, opt => opt.Ignore())
                                                    .ForMember(dest => dest.BlockedTimeMSec, opt =>  opt.MapFrom(src => src.BlockedTimeMSec))
                                                    .ForMember(dest => dest.ConnectTimeMSec, opt =>  opt.MapFrom(src => src.ConnectTimeMSec))
                                                    .ForMember(dest => dest.ContentBytes, opt => opt.MapFrom(src => src.ContentBytes))
                                                    .ForMember(dest => dest.RedirectTimeMSec, opt => opt.MapFrom(src => src.RedirectTimeMSecFull > 0 ? src.RedirectTimeMSecFull : (int?)null))
                                                    .ForMember(dest => dest.SendTimeMSec, opt => opt.MapFrom(src => src.SendTimeMSec))
                                                    .ForMember(dest => dest.SslTimeMSec, opt => opt.MapFrom(src => src.SslTimeMSec))
                                                    .ForMember(dest => dest.WaitTimeMSec, opt => opt.MapFrom(src => src.WaitTimeMSec))
                                                    .ForMember(dest => dest.ReceiveTimeMSec, opt => opt.MapFrom(src => src.ReceiveTimeMSec));
        }
    }
}
