/*
 * Names and describes a monitor query that turns string parameters into a result string, with a
 * response context for headers, content type, status and redirects.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IMonitorQuery
    {
        string MonitorName { get; }
        string MonitorDescription { get; }
        string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext);
    }
}
