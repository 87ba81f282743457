/*
 * Builds a DNS response from one step's metrics by filling three sections in a fixed order:
 * answers, then authorities, then additional records. For each section, it keeps the metrics whose
 * MetricData contains that section's name key. Each kept metric is then resolved into a record
 * using the section's key table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.ValueResolvers;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using static MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.DnsMapper.DnsMapperConstants;

namespace  MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    class StepResultsToDnsResponseDataConverter : ITypeConverter<IStepResults, DnsTraceResponseData>
    {
        public DnsTraceResponseData Convert(IStepResults stepResults, DnsTraceResponseData destination, ResolutionContext context)
        {
            // A null step maps to null, not to an empty response.
            if (stepResults == null)
                return null;

            // When a destination is passed in, records are appended to whatever it already holds.
            if (destination == null)
                destination = new DnsTraceResponseData();

            foreach (var answer in GetAnswerRecords(stepResults))
            {
                destination.AddAnswer(answer);
            }

            foreach (var authority in GetAuthorityRecords(stepResults))
            {
                destination.AddAuthority(authority);
            }

            foreach (var additional in GetAdditionalRecords(stepResults))
            {
                destination.AddAdditional(additional);
            }

            return destination;
        }

        private DnsTraceResponseRecordAnswer CreateResponseRecord(IMetricItem metricItem, IReadOnlyDictionary<string, string> keysTable)
        {
            // A fresh resolver and record are made per metric. The resolver fills the record from
            // the metric using the section's key table, and is called with a null context.
            var resolver = new MetricItemToDnsResponseRecordAnswerResolver();
            var responseRecord = new DnsTraceResponseRecordAnswer();
            resolver.Resolve(metricItem, keysTable, responseRecord, null);

            return responseRecord;
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAdditionalRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AdditionalKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAnswerRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AnswerKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAuthorityRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, AuthorityKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetResponseRecordsList(IStepResults stepResults, IReadOnlyDictionary<string, string> keysTable)
        {
            var responseRecordsList = new List<DnsTraceResponseRecordAnswer>();
            // The section's name key is the only membership test. A metric holding
            // "cp-dns.results.answer.name" becomes an answer record, and a metric holding both the
            // answer and the authority name keys yields a record in each section.
            var currentMetrics = stepResults.Metrics.Where(metric => metric.MetricData.ContainsKey(keysTable[KeyName]));

            foreach (var metricItem in currentMetrics)
            {
                // Records keep the order of stepResults.Metrics. The list is built eagerly, so the
                // metrics are enumerated once per section.
                responseRecordsList.Add(CreateResponseRecord(metricItem, keysTable));
            }

            return responseRecordsList;
        }
    }
}
