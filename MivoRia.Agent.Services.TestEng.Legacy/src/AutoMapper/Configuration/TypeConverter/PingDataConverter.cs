/*
 * Maps monitor test results to PingData by returning a new, empty PingData each time; the source
 * and any supplied destination are ignored.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class PingDataConverter : ITypeConverter<IMonitorTestResults, PingData>
    {
        public PingData Convert(IMonitorTestResults source, PingData destination, ResolutionContext context)
        {
            return new PingData();
        }
    }
}
