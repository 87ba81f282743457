/*
 * Turns a step's flat list of metric items into a DNS trace response with answer, authority and
 * additional sections. Convert calls the three section getters in turn. Each getter passes its own
 * keys table from DnsMapperConstants to GetResponseRecordsList. That method picks the metrics
 * carrying the table's "Name" key and has MetricItemToDnsResponseRecordAnswerResolver fill a fresh
 * record for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.ValueResolvers;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters
{
    internal class StepResultsToDnsResponseDataConverter : ITypeConverter<IStepResults, DnsTraceResponseData>
    {
        /// <summary>
        /// A null source yields null rather than an empty response. A supplied destination is kept,
        /// and the new records are appended to whatever it already holds.
        /// </summary>
        public DnsTraceResponseData Convert(IStepResults stepResults, DnsTraceResponseData destination, ResolutionContext context)
        {
            if (stepResults == null)
            {
                return null;
            }
            if (destination == null)
            {
                destination = new DnsTraceResponseData();
            }
            // Sections are filled in the fixed order answer, authority, additional, and each one
            // walks the metrics once.
            foreach (DnsTraceResponseRecordAnswer answerRecord in GetAnswerRecords(stepResults))
            {
                destination.AddAnswer(answerRecord);
            }
            foreach (DnsTraceResponseRecordAnswer answerRecord in GetAuthorityRecords(stepResults))
            {
                destination.AddAuthority(answerRecord);
            }
            foreach (DnsTraceResponseRecordAnswer answerRecord in GetAdditionalRecords(stepResults))
            {
                destination.AddAdditional(answerRecord);
            }
            return destination;
        }

        /// <summary>
        /// Each metric item gets a new resolver and a new record. The resolver fills the record
        /// using the same keys table that selected the item, and gets a null resolution context.
        /// </summary>
        private DnsTraceResponseRecordAnswer CreateResponseRecord(IMetricItem metricItem, IReadOnlyDictionary<string, string> keysTable)
        {
            MetricItemToDnsResponseRecordAnswerResolver resolver = new MetricItemToDnsResponseRecordAnswerResolver();
            DnsTraceResponseRecordAnswer answerRecord = new DnsTraceResponseRecordAnswer();
            resolver.Resolve(metricItem, keysTable, answerRecord, null);

            return answerRecord;
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAdditionalRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, DnsMapperConstants.AdditionalKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAnswerRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, DnsMapperConstants.AnswerKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetAuthorityRecords(IStepResults stepResults)
        {
            return GetResponseRecordsList(stepResults, DnsMapperConstants.AuthorityKeysTable);
        }

        private IEnumerable<DnsTraceResponseRecordAnswer> GetResponseRecordsList(IStepResults stepResults, IReadOnlyDictionary<string, string> keysTable)
        {
            List<DnsTraceResponseRecordAnswer> answerRecordsList = new List<DnsTraceResponseRecordAnswer>();

            // Only the table's "Name" entry decides which section an item belongs to. An item
            // holding the Name keys of two tables appears in both sections, and one matching none
            // is skipped. Records keep the order of stepResults.Metrics.
            IEnumerable<IMetricItem> answerMetricItems = stepResults.Metrics.Where(
                metric => metric.MetricData.ContainsKey(keysTable["Name"]));

            foreach (IMetricItem answerMetricItem in answerMetricItems)
            {
                answerRecordsList.Add(CreateResponseRecord(answerMetricItem, keysTable));
            }
            return answerRecordsList;
        }
    }
}
