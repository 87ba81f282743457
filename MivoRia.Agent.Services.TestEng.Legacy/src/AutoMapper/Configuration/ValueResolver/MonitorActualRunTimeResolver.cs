/*
 * Member resolver for a DateTime read from a read-only dictionary. It throws NotSupportedException
 * on every call, so any map configured with it fails when the value is resolved.
 */
using AutoMapper;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver
{
    internal class MonitorActualRunTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, DateTime>
    {
        public DateTime Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, DateTime destMember, ResolutionContext context)
        {
            throw new System.NotSupportedException("Not yet in use.");
        }
    }
}
