/*
 * AutoMapper type converter from monitor test results to PingData that returns a new PingData from
 * its parameterless constructor, whatever the source, destination or context.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class PingDataConverter : ITypeConverter<IMonitorTestResults, PingData>
    {
        public PingData Convert(IMonitorTestResults source, PingData destination, ResolutionContext context)
        {
            return new PingData();
        }
    }
}
