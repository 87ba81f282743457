/*
 * Builds one DNS trace from a list of step results, turning each group of steps into a numbered
 * DnsTraceDataLevel. A single step forms one group; otherwise steps are grouped by their level-id
 * number in ascending order, and steps without a parseable id are dropped. Each step becomes a
 * DnsTraceDataLevelGroup holding a mapped response, the query name, type and class, and per-server
 * statistics. Levels are added to the destination in order until Add refuses one.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters
{
    internal class StepResultsListToDnsDataConverter : ITypeConverter<IReadOnlyList<IStepResults>, DnsTraceData>
    {
        #region ITypeConverter implementation

        public DnsTraceData Convert(IReadOnlyList<IStepResults> stepResultsList, DnsTraceData destination, ResolutionContext context)
        {
            if (stepResultsList == null)
            {
                return null;
            }

            if (destination == null)
            {
                destination = new DnsTraceData();
            }

            List<List<IStepResults>> stepResultsGroups = new List<List<IStepResults>>();

            if (stepResultsList.Count == 1)
            {
                // A lone step is used as its level even when it has no level id.
                stepResultsGroups.Add(new List<IStepResults>(stepResultsList));
            }
            else
            {
                // SortedDictionary orders the levels by id, so steps arriving with ids 3, 1 and 2
                // still form levels in the order 1, 2, 3.
                SortedDictionary<int, List<IStepResults>> idToStepsDict = new SortedDictionary<int, List<IStepResults>>();
                foreach (IStepResults stepResults in stepResultsList)
                {
                    if (stepResults.OtherData.TryGetValue("cp-dns.results.level-id.number", out object levelIdObj) &&
                        int.TryParse(string.Format("{0}", levelIdObj), NumberStyles.Integer, CultureInfo.InvariantCulture, out int levelId))
                    {
                        if (!idToStepsDict.ContainsKey(levelId))
                        {
                            idToStepsDict[levelId] = new List<IStepResults>();
                        }
                        idToStepsDict[levelId].Add(stepResults);
                    }
                }

                foreach (KeyValuePair<int, List<IStepResults>> idAndSteps in idToStepsDict)
                {
                    stepResultsGroups.Add(idAndSteps.Value);
                }
            }
            
            // Index is assigned per group starting at 1, not taken from the level id: ids 5 and 9
            // become Index 1 and 2.
            byte index = 1;

            foreach (IReadOnlyList<IStepResults> stepsWithSameLevelId in stepResultsGroups)
            {
                DnsTraceDataLevel tracerouteDataLevel = new DnsTraceDataLevel() { Index = index++ };
                foreach (IStepResults stepResults in stepsWithSameLevelId)
                {
                    IReadOnlyDictionary<string, object> dataDictionary = stepResults.OtherData;
                    // An invalid-URL error ends the conversion at once; levels already added stay,
                    // and the level being built is discarded.
                    if (dataDictionary.TryGetValue<string>("common.results.error-code", out string errCode) &&
                        errCode.Equals("common.results.error.other.invalid-url"))
                    {
                        destination.ErrorCode = AvailableDnsTraceErrorCode.InvalidUrl;
                        return destination;
                    }

                    DnsTraceResponseData dnsTraceResponseData = new DnsTraceResponseData();
                    context.Mapper.Map(stepResults, dnsTraceResponseData);

                    if (dataDictionary.TryGetValue<string>("cp-dns.results.question.name", out string queryName))
                    {
                        dnsTraceResponseData.Query.Name = queryName;
                    }
                    // Enum.TryParse here is case-sensitive; a type or class text that does not
                    // parse keeps the value set by the earlier Map call.
                    if (dataDictionary.TryGetValue<string>("cp-dns.results.question.type", out string dnsQueryType) &&
                        Enum.TryParse(dnsQueryType, out AvailableDnsQueryType availableDnsQueryType))
                    {
                        dnsTraceResponseData.Query.DnsType = availableDnsQueryType;
                    }
                    if (dataDictionary.TryGetValue<string>("cp-dns.results.question.class", out string dnsClass) &&
                        Enum.TryParse(dnsClass, out AvailableDnsTraceClass availableDnsClass))
                    {
                        dnsTraceResponseData.Query.DnsClass = availableDnsClass;
                    }

                    DnsTraceDataLevelGroup tracerouteDataLevelGroup = new DnsTraceDataLevelGroup()
                    {
                        ResponseData = dnsTraceResponseData
                    };

                    List<DnsTraceDataLevelGroupStats> tracerouteDataLevelGroupStatsList = new List<DnsTraceDataLevelGroupStats>();
                    // Statistics come from the step's own data when it names a server, otherwise
                    // one entry per metric that names a server. A step with neither gets a group
                    // with no statistics.
                    if (stepResults.OtherData.ContainsKey("cp-dns.results.server.name"))
                    {
                        DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats = new DnsTraceDataLevelGroupStats();
                        context.Mapper.Map(stepResults.OtherData, dnsTraceDataLevelGroupStats);
                        tracerouteDataLevelGroupStatsList.Add(dnsTraceDataLevelGroupStats);
                    }
                    else
                    {
                        var metricItems = stepResults.Metrics.Where(metric => metric.MetricData.ContainsKey("cp-dns.results.server.name"));
                        foreach (var metricItem in metricItems)
                        {
                            var dnsTraceDataLevelGroupStats = new DnsTraceDataLevelGroupStats();
                            context.Mapper.Map(metricItem.MetricData, dnsTraceDataLevelGroupStats);
                            tracerouteDataLevelGroupStatsList.Add(dnsTraceDataLevelGroupStats);
                        }
                    }
                    foreach (DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats in tracerouteDataLevelGroupStatsList)
                    {
                        tracerouteDataLevelGroup.Add(dnsTraceDataLevelGroupStats);
                    }

                    // Each step that reports a protocol overwrites IsTcp, so the last such step
                    // decides it.
                    if (dataDictionary.TryGetValue<string>("cp-dns.results.protocol", out string dnsProtocol))
                    {
                        destination.IsTcp = dnsProtocol.Equals("TCP", StringComparison.InvariantCultureIgnoreCase);
                    }

                    // Set on every step, so the level's QueryType ends up as the query type of the
                    // last step in its group.
                    tracerouteDataLevel.QueryType = dnsTraceResponseData.Query.DnsType;
                    tracerouteDataLevel.Add(tracerouteDataLevelGroup);
                }

                // A false result from Add is recorded as too many CNAME levels, and the remaining
                // groups are not added.
                if (!destination.Add(tracerouteDataLevel))
                {
                    destination.ErrorCode = AvailableDnsTraceErrorCode.SpecsFailureMaxCnameLevelsExceeded;
                    break;
                }
            }

            return destination;
        }

        #endregion ITypeConverter implementation
    }
}
