/*
 * Defines the HTML, CSV and JSON output formats for monitors, and a query that supplies monitor
 * content along with its own name and description.
 */
using System.Runtime.Serialization;

namespace MivoRia.Common.Interfaces.Core
{
    [DataContract]
    public enum MonitorFormat
    {
        [EnumMember]
        Html = 0,
        [EnumMember]
        Csv = 1,
        [EnumMember]
        Json = 2,
    }

    public interface IMonitorQuery : IMonitorContent
    {
        string MonitorName { get; }

        string MonitorDescription { get; }
    }
}
