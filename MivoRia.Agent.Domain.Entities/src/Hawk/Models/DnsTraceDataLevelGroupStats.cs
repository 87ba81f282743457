/*
 * Holds the statistics of one DNS trace level group: lookup and DNSSEC timings, the server queried
 * and the forms of its address and name, a return code or error message, optional ping and
 * trace-route results, two lists of service identifiers, and a version byte. Values sit in public
 * auto-properties that both the read-only and the mutable interface reach through explicit
 * implementations. Writers using the mutable view and readers using the read-only view therefore
 * share one store. The two lists reach readers as IReadOnlyList by casting the stored IList, and
 * that cast limits which list types may be assigned.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceDataLevelGroupStats :
        IDnsTraceDataLevelGroupStats,
        IDnsTraceDataLevelGroupStatsMutable
    {
        public int DnssecTimeMSec { get; set; }
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// No constructor creates this list, so it stays null until a writer assigns one; the
        /// read-only getter then passes the null through its cast unchanged.
        /// </summary>
        public IList<short> InternetServicesUsed { get; set; }
        public int LookupTimeMSec { get; set; }
        public string? NameServerId { get; set; }
        /// <summary>
        /// Held by interface, so any IPingData implementation can be attached; it stays null until
        /// assigned, as does TraceRoute.
        /// </summary>
        public IPingData? Ping { get; set; }
        public Enumerations.AvailableDnsTraceRCode? ReturnCode { get; set; }
        public string? ServerAddress { get; set; }
        public string? ServerAddressInput { get; set; }
        public string? ServerHostNameBind { get; set; }
        /// <summary>
        /// A ushort matches the 16-bit port range, 0 to 65535.
        /// </summary>
        public ushort ServerPort { get; set; }
        public IList<int> StackMapServicesUsed { get; set; }
        public ITraceRouteData? TraceRoute { get; set; }
        public byte Version { get; set; }

        #region Explicit Implementations

        int IDnsTraceDataLevelGroupStats.DnssecTimeMSec => DnssecTimeMSec;
        int IDnsTraceDataLevelGroupStatsMutable.DnssecTimeMSec
        {
            get => DnssecTimeMSec;
            set => DnssecTimeMSec = value;
        }
        string? IDnsTraceDataLevelGroupStats.ErrorMessage => ErrorMessage;
        string? IDnsTraceDataLevelGroupStatsMutable.ErrorMessage
        {
            get => ErrorMessage;
            set => ErrorMessage = value;
        }
        /// <summary>
        /// The cast hands out the same list instance, not a copy, so later writes through the
        /// mutable view show up here. It succeeds for List&lt;short&gt; and arrays, which also
        /// implement IReadOnlyList&lt;short&gt;, but an assigned IList&lt;short&gt; that does not
        /// makes this getter throw InvalidCastException.
        /// </summary>
        IReadOnlyList<short> IDnsTraceDataLevelGroupStats.InternetServicesUsed => (IReadOnlyList<short>)InternetServicesUsed;
        IList<short> IDnsTraceDataLevelGroupStatsMutable.InternetServicesUsed
        {
            get => InternetServicesUsed;
            set => InternetServicesUsed = value;
        }
        int IDnsTraceDataLevelGroupStats.LookupTimeMSec => LookupTimeMSec;
        int IDnsTraceDataLevelGroupStatsMutable.LookupTimeMSec
        {
            get => LookupTimeMSec;
            set => LookupTimeMSec = value;
        }
        string? IDnsTraceDataLevelGroupStats.NameServerId => NameServerId;
        string? IDnsTraceDataLevelGroupStatsMutable.NameServerId
        {
            get => NameServerId;
            set => NameServerId = value;
        }
        IPingData? IDnsTraceDataLevelGroupStats.Ping => Ping;
        IPingData? IDnsTraceDataLevelGroupStatsMutable.Ping
        {
            get => Ping;
            set => Ping = value;
        }
        Enumerations.AvailableDnsTraceRCode? IDnsTraceDataLevelGroupStats.ReturnCode => ReturnCode;
        Enumerations.AvailableDnsTraceRCode? IDnsTraceDataLevelGroupStatsMutable.ReturnCode
        {
            get => ReturnCode;
            set => ReturnCode = value;
        }
        string? IDnsTraceDataLevelGroupStats.ServerAddress => ServerAddress;
        string? IDnsTraceDataLevelGroupStatsMutable.ServerAddress
        {
            get => ServerAddress;
            set => ServerAddress = value;
        }
        string? IDnsTraceDataLevelGroupStats.ServerAddressInput => ServerAddressInput;
        string? IDnsTraceDataLevelGroupStatsMutable.ServerAddressInput
        {
            get => ServerAddressInput;
            set => ServerAddressInput = value;
        }
        string? IDnsTraceDataLevelGroupStats.ServerHostNameBind => ServerHostNameBind;
        string? IDnsTraceDataLevelGroupStatsMutable.ServerHostNameBind
        {
            get => ServerHostNameBind;
            set => ServerHostNameBind = value;
        }
        ushort IDnsTraceDataLevelGroupStats.ServerPort => ServerPort;
        ushort IDnsTraceDataLevelGroupStatsMutable.ServerPort
        {
            get => ServerPort;
            set => ServerPort = value;
        }
        /// <summary>
        /// Same rule as InternetServicesUsed: the stored IList&lt;int&gt; must also implement
        /// IReadOnlyList&lt;int&gt; or reading throws InvalidCastException, and a null list is
        /// returned as null.
        /// </summary>
        IReadOnlyList<int> IDnsTraceDataLevelGroupStats.StackMapServicesUsed => (IReadOnlyList<int>)StackMapServicesUsed;
        IList<int> IDnsTraceDataLevelGroupStatsMutable.StackMapServicesUsed
        {
            get => StackMapServicesUsed;
            set => StackMapServicesUsed = value;
        }
        ITraceRouteData? IDnsTraceDataLevelGroupStats.TraceRoute => TraceRoute;
        ITraceRouteData? IDnsTraceDataLevelGroupStatsMutable.TraceRoute
        {
            get => TraceRoute;
            set => TraceRoute = value;
        }
        byte IDnsTraceDataLevelGroupStats.Version => Version;
        byte IDnsTraceDataLevelGroupStatsMutable.Version
        {
            get => Version;
            set => Version = value;
        }
        #endregion
    }
}
