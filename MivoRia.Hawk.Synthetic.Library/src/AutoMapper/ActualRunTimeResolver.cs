/*
 * AutoMapper member value resolver that turns the navigation-start timestamp in a dictionary of
 * result values into a DateTime. It reads the entry through AutoMapperUtility and converts it with
 * the timing provider taken from a shared singleton container. A null source or dictionary, a
 * value that is not a Timestamp, or an invalid timestamp all yield default(DateTime).
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class ActualRunTimeResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, DateTime>
    {
        public DateTime Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, DateTime destinationMember,
            ResolutionContext context)
        {
            Object objectValue = null;
            DateTime actualRuTime = default(DateTime);

            if (source == null || sourceMember == null)
            {
                return actualRuTime;
            }

            objectValue = AutoMapperUtility.GetValueObjectFromDictionary<Timestamp>(sourceMember, "common.results.page.metrics.timestamp.navigation-start");
            if (objectValue != null && objectValue is Timestamp)
            {
                Timestamp actualUnixTime = (Timestamp)objectValue;
                // Timestamp.Invalid is never handed to the timing provider, so the result stays
                // DateTime.MinValue, the default value.
                if (actualUnixTime != Timestamp.Invalid)
                {
                    ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;
                    actualRuTime = timingProvider.ToDateTime(actualUnixTime);
                }
            }

            return actualRuTime;
        }
    }
}
