/*
 * Defines a map from a step result onto itself that copies no members. Its only effect is to set
 * the context item "IsPingMonitor" to true before mapping, when the context provides an items
 * dictionary.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.Profiles
{
    internal class PingMapperContextProfile : Profile
    {
        public override string ProfileName
        {
            get
            {
                return "PingMapperContextProfile";
            }
        }

        public PingMapperContextProfile()
        {
            this.
                CreateMap<IStepResults, IStepResults>().
                BeforeMap((src, dst, cxt) =>
                    {
                        Dictionary<string, object> items;

                        // When TryGetItems yields no dictionary, the flag is not recorded and the
                        // map has no effect.
                        if (cxt.TryGetItems(out items))
                        {
                            items["IsPingMonitor"] = true;
                        }
                    }).
                ForAllMembers(opt => opt.Ignore());
        }
    }
}
