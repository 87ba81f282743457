using System;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Runs a legacy synthetic SMTP test through the agent's SMTP monitor plug-in and maps its
    /// results back into the legacy SmtpData record.
    /// </summary>
    public static class TemporarySmtpImpl
    {
        private static readonly Lazy<SmtpDataMetricConverter> MetricConverter =
            new Lazy<SmtpDataMetricConverter>(() => new SmtpDataMetricConverter(new PlugInTimeFrameResolver()));

        public static SmtpData RunSmtp(Logger log, SyntheticNodeTest test)
        {
            ITestResults resultsObj;

            return RunSmtp(log, test, out resultsObj);
        }

        /// <summary>
        /// Never throws: a URL that cannot be parsed gives InvalidUrl, any other failure
        /// MonitorProblem. resultsObj holds the plug-in's raw results when the dispatch ran.
        /// </summary>
        public static SmtpData RunSmtp(Logger log, SyntheticNodeTest test, out ITestResults resultsObj)
        {
            SmtpData smtpData;
            resultsObj = null;

            try
            {
                Uri canonicalUrl = TestUrlToMonitorCanonicalUrl(test.Url);

                resultsObj = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(canonicalUrl, new SmtpTestMonitorCapabilities(test));

                smtpData = MetricConverter.Value.Convert(resultsObj.MonitorResults.First().StepResults.First());
            }
            catch (UriFormatException ex)
            {
                log?.Exception(ex);
                smtpData = new SmtpData { ErrorCode = AvailableSmtpErrorCode.InvalidUrl };
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                smtpData = new SmtpData { ErrorCode = AvailableSmtpErrorCode.MonitorProblem };
            }

            return smtpData;
        }

        /// <summary>
        /// "smtp://host[:port]", "smtps://host[:port]" or a bare host become the plug-in's
        /// "cp-smtp://" / "cp-smtps://" URL.
        /// </summary>
        private static Uri TestUrlToMonitorCanonicalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new UriFormatException("The SMTP test has no URL.");
            }

            int index = url.IndexOf("://", StringComparison.Ordinal);
            string scheme = index > 0 ? url.Substring(0, index) : "smtp";
            string rest = index >= 0 ? url.Substring(index + 3) : url;
            bool isSecure = scheme.EndsWith("s", StringComparison.OrdinalIgnoreCase);

            return new Uri((isSecure ? "cp-smtps://" : "cp-smtp://") + rest);
        }

        /// <summary>
        /// The plug-in's time frames come from the container's timing provider, as the MQTT and
        /// NTP paths read them.
        /// </summary>
        private class PlugInTimeFrameResolver : TimeFrameResolver
        {
            protected override ITimingProvider _TimeConversionProvider => TemporaryManualContainerSingleton.Instance.TimingProvider;
        }

        private class SmtpTestMonitorCapabilities : TestMonitorCapabilities
        {
            public SmtpTestMonitorCapabilities(SyntheticNodeTest test)
                : base(test)
            {
            }
        }
    }
}
