using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    /// <summary>
    /// Encapsulates the Metric Data for the SMTP Monitor plugin..
    /// </summary>
    internal class SmtpMetrics : MetricItem
    {
        /// <summary>
        /// Gets or sets the server data 
        /// </summary>
        public string ServerData { get; set; }

        /// <summary>
        /// Gets or sets the transaction data.
        /// </summary>
        public string TransactionData { get; set; }

        /// <summary>
        /// Gets or sets the total mail bytes. 
        /// </summary>
        public int? MailBytes { get; set; }

        /// <summary>
        /// Gets or sets the mail greeting timing. 
        /// </summary>
        public TimeFrame MailGreetingTiming { get; set; }

        /// <summary>
        /// Gets or sets the mail helo timing. 
        /// </summary>
        public TimeFrame MailHeloTiming { get; set; }

        /// <summary>
        /// Gets or sets the mail authentication timing. 
        /// </summary>
        public TimeFrame MailAuthenticationTiming { get; set; }

        /// <summary>
        /// Gets the metrics collection 
        /// </summary>
        public override IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // The dictionary is built once, on first access. Properties changed after that are
                // not reflected.
                if (MetricsStore == null)
                {
                    // The base getter is called only for its effect. The code below assumes
                    // MetricsStore is non-null afterwards.
                    _ = base.MetricData;

                    // Unset, empty or invalid values are left out, so a missing key means the step
                    // was not measured or reached.
                    if (MailBytes != null)
                    {
                        MetricsStore["cp-smtp.results.mail-bytes"] = MailBytes;
                    }
                    if (!string.IsNullOrEmpty(ServerData))
                    {
                        MetricsStore["cp-smtp.results.server-data"] = ServerData;
                    }
                    if (!string.IsNullOrEmpty(TransactionData))
                    {
                        MetricsStore["cp-smtp.results.transaction-data"] = TransactionData;
                    }
                    if (!MailGreetingTiming.IsInvalid)
                    {
                        MetricsStore["cp-smtp.results.mail-greeting-time"] = MailGreetingTiming;
                    }
                    if (!MailHeloTiming.IsInvalid)
                    {
                        MetricsStore["cp-smtp.results.mail-helo-time"] = MailHeloTiming;
                    }
                    if (!MailAuthenticationTiming.IsInvalid)
                    {
                        MetricsStore["cp-smtp.results.mail-auth-time"] = MailAuthenticationTiming;
                    }
                }

                // This cast relies on MetricsStore also implementing IReadOnlyDictionary.
                return (IReadOnlyDictionary<string, object>)MetricsStore;
            }
        }
    }
}
