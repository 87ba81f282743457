/*
 * Holds the settings of a DNS test on top of BaseTest: a name server, query type, EDNS subnet,
 * retry and timeout limits, an outage switch and a TLD failure threshold with an ignore list. Each
 * value lives in one auto-property, and the explicit IDnsTestMutable members only forward to it,
 * so a write through either view is seen by the other.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class DnsTest : BaseTest, IDnsTest, IDnsTestMutable
    {
        public string EdnsSubnet { get; set; }

        public string NameServer { get; set; }

        /// <summary>
        /// Nullable so that no value can be told apart from zero; as a byte it cannot exceed 255.
        /// </summary>
        public byte? QueryAttempts { get; set; }

        public short? QueryTimeout { get; set; }

        public string QueryTypeName { get; set; }

        public bool IsNetworkOutageEnabled { get; set; }

        public int TldServerMinimumFailureCount { get; set; }

        /// <summary>
        /// Stored as one string as given; nothing here splits or checks it.
        /// </summary>
        public string TldHostIgnoreList { get; set; }

#region Implementation of IDnsTestMutable

        string IDnsTestMutable.EdnsSubnet
        {
            get => EdnsSubnet;
            set => EdnsSubnet = value;
        }

        string IDnsTestMutable.NameServer
        {
            get => NameServer;
            set => NameServer = value;
        }

        byte? IDnsTestMutable.QueryAttempts
        {
            get => QueryAttempts;
            set => QueryAttempts = value;
        }

        short? IDnsTestMutable.QueryTimeout
        {
            get => QueryTimeout;
            set => QueryTimeout = value;
        }

        string IDnsTestMutable.QueryTypeName
        {
            get => QueryTypeName;
            set => QueryTypeName = value;
        }

        bool IDnsTestMutable.IsNetworkOutageEnabled
        {
            get => IsNetworkOutageEnabled;
            set => IsNetworkOutageEnabled = value;
        }

        int IDnsTestMutable.TldServerMinimumFailureCount
        {
            get => TldServerMinimumFailureCount;
            set => TldServerMinimumFailureCount = value;
        }

        string IDnsTestMutable.TldHostIgnoreList
        {
            get => TldHostIgnoreList;
            set => TldHostIgnoreList = value;
        }


#endregion

    }
}
