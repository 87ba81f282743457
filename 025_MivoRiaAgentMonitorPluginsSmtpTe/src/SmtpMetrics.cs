/*
 * Holds one SMTP step's results: the recorded replies, the full transaction, the message size and
 * three timings. It exposes them as a key-value map on top of the base metric's entries, adding
 * each value only when it carries data.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Utility;
using System.Net.Sockets;
using System.Net.Security;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal class SmtpMetrics : MetricItem
    {
        #region Properties

        public string ServerData { get; set; }

        public string TransactionData { get; set; }

        /// <summary>
        /// Null until the DATA step succeeds, then the message string's Length.
        /// </summary>
        public int? MailBytes { get; set; }
        
        /// <summary>
        /// A timing is reported only while its IsInvalid flag is false.
        /// </summary>
        public TimeFrame MailGreetingTiming { get; set; }
        
        public TimeFrame MailHeloTiming { get; set; }
        
        public TimeFrame MailAuthenticationTiming { get; set; }

        #endregion

        #region MetricItem Members

        public override IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // The map is filled only on the first read, while MetricsStore is null. Later
                // reads return the same map, so values changed after that read do not appear.
                if (MetricsStore == null)
                {
                    // The base entries are read first, and the entries below are written into
                    // MetricsStore, which is then returned.
                    var io = base.MetricData;

                    if (MailBytes.HasValue)
                    {
                        MetricsStore["cp-ssl.results.mail-bytes"] = MailBytes;
                    }

                    if (!string.IsNullOrEmpty(ServerData))
                    {
                        MetricsStore["cp-ssl.results.server-data"] = ServerData;
                    }

                    if (!string.IsNullOrEmpty(TransactionData))
                    {
                        MetricsStore["cp-ssl.results.transaction-data"] = TransactionData;
                    }

                    if (!MailGreetingTiming.IsInvalid)
                    {
                        MetricsStore["cp-ssl.results.mail-greeting-time"] = MailGreetingTiming;
                    }

                    if (!MailHeloTiming.IsInvalid)
                    {
                        MetricsStore["cp-ssl.results.mail-helo-time"] = MailHeloTiming;
                    }

                    if (!MailAuthenticationTiming.IsInvalid)
                    {
                        MetricsStore["cp-ssl.results.mail-auth-time"] = MailAuthenticationTiming;
                    }
                }

                return MetricsStore;
            }
        }

        #endregion
    }
}
