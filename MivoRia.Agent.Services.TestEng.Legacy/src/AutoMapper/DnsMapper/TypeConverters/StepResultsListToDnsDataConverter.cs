/*
 * Builds a DnsTraceData from a list of step results, one trace level per group of steps. A single
 * step forms one level by itself, and several steps are grouped by their level-id number in
 * ascending order. Each step becomes a level group holding its mapped response data, query fields
 * and per-server statistics. Levels are appended to the destination until one is rejected or an
 * invalid-URL error ends the conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    /// <summary>
    /// A <see cref="ITypeConverter{TSource,TDestination}"/> that uses the given source <see cref="IReadOnlyList{IStepResults}"/> to construct a destination <see cref="DnsTraceData"/>.
    /// </summary>
    /// <inheritdoc />
    internal class StepResultsListToDnsDataConverter : ITypeConverter<IReadOnlyList<IStepResults>, DnsTraceData>
    {
        #region ITypeConverter
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public DnsTraceData Convert(IReadOnlyList<IStepResults> stepResultsList, DnsTraceData destination, ResolutionContext context)
        {
            if (stepResultsList == null)
            {
                return null;
            }

            destination ??= new DnsTraceData();

            List<List<IStepResults>> stepResultsListsByLevelIdNumber = new();
            // With only one step its level id is never read, so a step lacking that key still
            // yields a level.
            if (stepResultsList.Count == 1)
            {
                stepResultsListsByLevelIdNumber.Add(new List<IStepResults>(stepResultsList));
            }
            else
            {
                // The sorted dictionary orders levels by id, so ids 7, 3 and 5 end up in the order
                // 3, 5, 7; steps without a parseable level id are dropped.
                SortedDictionary<int, List<IStepResults>> recursionLevelsIdsWithStepResults = new();

                foreach (IStepResults stepResults in stepResultsList)
                {
                    if (stepResults.OtherData.TryGetValue("cp-dns.results.level-id.number", out object levelIdObj) &&
                        int.TryParse($"{levelIdObj}", NumberStyles.Integer, CultureInfo.InvariantCulture, out int recursionLevelId))
                    {
                        if (!recursionLevelsIdsWithStepResults.ContainsKey(recursionLevelId))
                        {
                            recursionLevelsIdsWithStepResults[recursionLevelId] = new List<IStepResults>();
                        }

                        recursionLevelsIdsWithStepResults[recursionLevelId].Add(stepResults);
                    }
                }

                foreach (KeyValuePair<int, List<IStepResults>> recursionLevelIdWithStepResults in recursionLevelsIdsWithStepResults)
                {
                    stepResultsListsByLevelIdNumber.Add(recursionLevelIdWithStepResults.Value);
                }
            }
            // Level indexes are numbered from 1 in the order built above, not copied from the
            // level ids.
            byte levelIndexCounter = 1;
            foreach (IReadOnlyList<IStepResults> level in stepResultsListsByLevelIdNumber)
            {
                DnsTraceDataLevel dnsTraceDataLevel = new () { Index = levelIndexCounter++ };

                foreach (IStepResults stepResults in level)
                {
                    IReadOnlyDictionary<string, object> otherData = stepResults.OtherData;
                    // An invalid-URL error stops the conversion at once: the destination keeps
                    // only the levels already added, and the current level is discarded.
                    if (otherData.TryGetValue("common.results.error-code", out string stepResultErrorCode) &&
                        stepResultErrorCode.Equals("common.results.error.other.invalid-url"))
                    {
                        destination.ErrorCode = AvailableDnsTraceErrorCode.InvalidHost;
                        return destination;
                    }

                    DnsTraceResponseData dnsTraceResponseData = new ();

                    context.Mapper.Map<IStepResults, DnsTraceResponseData>(stepResults, dnsTraceResponseData);

                    if (otherData.TryGetValue("cp-dns.results.question.name", out string questionName))
                        dnsTraceResponseData.Query.Name = questionName;
                    if (otherData.TryGetValue("cp-dns.results.question.type", out string queryType))
                    {
                        // Enum.TryParse without the ignore-case flag is case sensitive; an
                        // unmatched name leaves the mapped query type unchanged.
                        if (System.Enum.TryParse(queryType, out AvailableDnsQueryType availableQueryType))
                            dnsTraceResponseData.Query.DnsType = availableQueryType;
                    }
                    if (otherData.TryGetValue("cp-dns.results.question.class", out string queryClass))
                    {
                        if (System.Enum.TryParse(queryClass, out AvailableDnsTraceClass availableQueryClass))
                            dnsTraceResponseData.Query.DnsClass = availableQueryClass;
                    }

                    DnsTraceDataLevelGroup dnsTraceDataLevelGroup = new () { ResponseData = dnsTraceResponseData };

                    List<DnsTraceDataLevelGroupStats> dnsTraceDataLevelGroupStatsList = new ();

                    // A server name in the step's own data yields a single stats entry built from
                    // that data. Otherwise one entry is built from each metric that carries a
                    // server name, which may produce none.
                    if (stepResults.OtherData.ContainsKey("cp-dns.results.server.name"))
                    {
                        DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats = new ();
                        context.Mapper.Map<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>(stepResults.OtherData, dnsTraceDataLevelGroupStats);
                        dnsTraceDataLevelGroupStatsList.Add(dnsTraceDataLevelGroupStats);
                    }
                    else
                    {
                        IEnumerable<IMetricItem> metricItemsContainingDnsServerInformation = stepResults.Metrics
                            .Where(metric => metric.MetricData.ContainsKey("cp-dns.results.server.name")
                        );

                        foreach (IMetricItem metricItem in metricItemsContainingDnsServerInformation)
                        {
                            DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats = new ();
                            context.Mapper.Map<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>(metricItem.MetricData, dnsTraceDataLevelGroupStats);
                            dnsTraceDataLevelGroupStatsList.Add(dnsTraceDataLevelGroupStats);
                        }
                    }

                    foreach (DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats in dnsTraceDataLevelGroupStatsList)
                    {
                        dnsTraceDataLevelGroup.Add(dnsTraceDataLevelGroupStats);
                    }

                    // The last step that reports a protocol decides IsTcp for the whole trace.
                    if (otherData.TryGetValue("cp-dns.results.protocol", out string destinationProtocol))
                    {
                        destination.IsTcp = destinationProtocol.Equals("TCP", StringComparison.InvariantCultureIgnoreCase);
                    }

                    // Each step overwrites the level's query type, so the level ends with the type
                    // of its last step.
                    dnsTraceDataLevel.QueryType = dnsTraceResponseData.Query.DnsType;
                    dnsTraceDataLevel.Add(dnsTraceDataLevelGroup);
                }

                // When the destination rejects a level, the trace is flagged as a broken recursion
                // sequence and no further levels are added.
                if (!destination.Add(dnsTraceDataLevel))
                {
                    destination.ErrorCode = AvailableDnsTraceErrorCode.RecursionBrokenSequence;
                    break;
                }
            }

            return destination;
        }
        #endregion
    }
}
