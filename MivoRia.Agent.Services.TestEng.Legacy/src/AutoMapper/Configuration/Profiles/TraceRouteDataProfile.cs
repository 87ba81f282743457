/*
 * Maps a synthetic node test onto trace route settings, copying only the DSCP and ECN values. The
 * class is marked obsolete.
 */
#region Using Directives

using System;
using AutoMapper;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Heijden.DNS;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    public class TraceRouteDataProfile
        : Profile
    {
        public override string ProfileName => "TraceRouteDataProfile";

        public TraceRouteDataProfile()
        {
            CreateMap<SyntheticNodeTest, TraceRouteData>()
                .ConvertUsing((source, destination) =>
                {
                    // 255 is treated as "no DSCP value" and becomes null. Any other value, for
                    // example 46, is copied unchanged.
                    destination.DscpValue = source.DscpValue != 255 ? source.DscpValue : null;
                    destination.EcnValue = source.EcnValue ?? null;

                    // The lambda fills in the destination it is given and returns it rather than
                    // creating one.
                    return destination;
                });
        }
    }
}
