/*
 * Holds one peer entry parsed from the BGP source's reply, filled by BgpUrlProcessor and then
 * handed to a BgpMetrics through Accept; fields absent from the entry keep their defaults, such as
 * Origin 0.
 */
using System;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    public class BgpDataItem
    {
        public string ErrorCode { get; set; }
        public string Prefix { get; set; }
        public IPAddress Peer { get; set; }
        public IPAddress NextHop { get; set; }
        public string AsPath { get; set; }
        public ushort Announcements { get; set; }
        public ushort Withdrawals { get; set; }
        public DateTime LastModified { get; set; }
        public byte Origin { get; set; }
    }
}
