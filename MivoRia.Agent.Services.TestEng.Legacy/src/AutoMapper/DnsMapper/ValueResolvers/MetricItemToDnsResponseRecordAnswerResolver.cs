/*
 * Fills one DNS answer record from a metric item's data. The keysTable maps the logical fields
 * Name, Type, Class, Ttl and Info to the real dictionary keys, so the same resolver serves records
 * stored under different key sets.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.ValueResolvers
{
    internal class MetricItemToDnsResponseRecordAnswerResolver : IValueResolver<IMetricItem, IReadOnlyDictionary<string, string>, DnsTraceResponseRecordAnswer>
    {
        public DnsTraceResponseRecordAnswer Resolve(
            IMetricItem metricItem,
            IReadOnlyDictionary<string, string> keysTable,
            DnsTraceResponseRecordAnswer recordAnswer,
            ResolutionContext context)
        {
            // Either input being null yields null, not an empty record.
            if (metricItem == null || keysTable == null)
                return null;

            if (recordAnswer == null)
                recordAnswer = new DnsTraceResponseRecordAnswer();

            IReadOnlyDictionary<string, object> dict = metricItem.MetricData;

            // The keysTable indexer throws KeyNotFoundException if a logical field name is missing
            // from it.
            if (dict.TryGetValue(keysTable["Name"], out string name))
                recordAnswer.Name = name;

            if (dict.TryGetValue(keysTable["Type"], out string dnsType))
            {
                // Enum.TryParse here is case-sensitive and also accepts numeric strings; text it
                // cannot parse leaves DnsType unchanged.
                if (Enum.TryParse(dnsType, out AvailableDnsTraceType parsedType))
                    recordAnswer.DnsType = parsedType;
            }

            if (dict.TryGetValue(keysTable["Class"], out string dnsClass))
            {
                if (Enum.TryParse(dnsClass, out AvailableDnsTraceClass parsedClass))
                    recordAnswer.DnsClass = parsedClass;
            }

            if (dict.TryGetValue(keysTable["Ttl"], out object val))
                recordAnswer.TTL = Convert.ToUInt32(val);

            if (dict.TryGetValue(keysTable["Info"], out string info))
                recordAnswer.Info = info;

            return recordAnswer;
        }
    }
}
