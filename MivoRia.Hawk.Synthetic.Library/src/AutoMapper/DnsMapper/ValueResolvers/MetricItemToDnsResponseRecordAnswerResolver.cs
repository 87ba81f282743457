/*
 * Fills a DNS response record from one metric item's data. The keys table passed in, one of the
 * answer, authority or additional tables, decides which metric keys are read. Each of the five
 * fields is written only when its key is present, and for type and class only when the text parses
 * to the enum. A field whose key is absent keeps the value the destination already held.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.ValueResolvers
{
    internal class MetricItemToDnsResponseRecordAnswerResolver :
        IValueResolver<IMetricItem, IReadOnlyDictionary<string, string>, DnsTraceResponseRecordAnswer>
    {
        public DnsTraceResponseRecordAnswer Resolve(
            IMetricItem metricItem,
            IReadOnlyDictionary<string, string> keysTable,
            DnsTraceResponseRecordAnswer recordAnswer,
            ResolutionContext context)
        {
            // With no metric item or no keys table, the result is null even if a destination
            // object was supplied.
            if (metricItem == null || keysTable == null)
            {
                return null;
            }

            // Reusing an existing destination keeps any fields that this metric data does not
            // supply.
            recordAnswer = (recordAnswer != null) ? recordAnswer : new DnsTraceResponseRecordAnswer();
            IReadOnlyDictionary<string, object> metricData = metricItem.MetricData;
            string name;
            // The indexer throws if the table lacks the field name; all three tables in
            // DnsMapperConstants carry all five.
            if (metricData.TryGetValue(keysTable[DnsMapperConstants.KeyName], out name))
            {
                recordAnswer.Name = name;
            }

            string dnsTypeString;
            AvailableDnsTraceType dnsType;
            // This Enum.TryParse overload is case-sensitive. It also accepts numeric text such as
            // "1", including numbers that match no named member.
            if (metricData.TryGetValue(keysTable[DnsMapperConstants.KeyType], out dnsTypeString) &&
                Enum.TryParse<AvailableDnsTraceType>(dnsTypeString, out dnsType))
            {
                recordAnswer.DnsType = dnsType;
            }

            string dnsClassString;
            AvailableDnsTraceClass dnsClass;
            if (metricData.TryGetValue(keysTable[DnsMapperConstants.KeyClass], out dnsClassString)
                && Enum.TryParse<AvailableDnsTraceClass>(dnsClassString, out dnsClass))
            {
                recordAnswer.DnsClass = dnsClass;
            }

            object ttlObject;
            if (metricData.TryGetValue(keysTable[DnsMapperConstants.KeyTtl], out ttlObject))
            {
                // Convert.ToUInt32 returns 0 for a null value. It throws OverflowException for
                // negatives such as -1 and FormatException for non-numeric text.
                recordAnswer.TTL = Convert.ToUInt32(ttlObject);
            }

            string info;
            if (metricData.TryGetValue(keysTable[DnsMapperConstants.KeyInfo], out info))
            {
                recordAnswer.Info = info;
            }

            return recordAnswer;
        }
    }
}
