/*
 * Copies the error details and the multi-test node id from a step's OtherData onto an existing
 * ping test result. A null destination is returned as null without reading the source.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.TypeConverters
{
    internal class StepResultsToPingTestResultsDataConverter :
        ITypeConverter<IStepResults, SyntheticNodePingTestResultsData>
    {
        public SyntheticNodePingTestResultsData Convert(IStepResults source, SyntheticNodePingTestResultsData destination, ResolutionContext context)
        {
            if (destination == null)
            {
                return destination;
            }

            if (source.OtherData.TryGetValue("common.results.error-details", out string errorMessage))
            {
                destination.ErrorMessage = errorMessage;
            }

            if (source.OtherData.TryGetValue("test.common.multi-test-node-id", out object multiTestNodeId))
            {
                // Convert.ToInt32 accepts numbers or numeric text; a value of 0 or less leaves
                // SyntheticLocationDestinationId as it was.
                var syntheticLocationDestinationId = System.Convert.ToInt32(multiTestNodeId);
                if (syntheticLocationDestinationId > 0)
                {
                    destination.SyntheticLocationDestinationId = syntheticLocationDestinationId;
                }
            }

            return destination;
        }
    }
}
