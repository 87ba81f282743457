/*
 * Takes one Wi-Fi measurement per Get: it appends a new step and metric, times DoGet, and stores
 * the timing on the step. DoGet checks, in order, that a provider exists, that a Wi-Fi adapter is
 * present and that it is connected; the first check that fails sets the error code and the rest
 * are skipped. If all pass, the gathered metrics and error code are kept. An exception becomes an
 * internal-failure code plus a warning, and the finally block copies the error code and any
 * metrics into the current metric.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using System;
using System.Globalization;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal class MonitorTestSession : TestSessionBase
    {
        public MonitorTestSession(MonitorContext context) : base(context)
        {
        }

        public override ITestResults EndSession()
        {
            return base.EndSession();
        }

        /// <summary>
        /// AddStep must come before AddMetric, because AddMetric appends to the step that AddStep
        /// just made current.
        /// </summary>
        public override void Get(Uri url)
        {
            CurrUrl = url;
            AddStep();
            AddMetric();

            // Only DoGet is timed, so creating the step and metric is not part of the step timing.
            TimeFrame timeFrame = Context.TimingProvider.TimeExecution(() => DoGet(url));
            CurrentStep.StepTiming = timeFrame;
        }

        private void DoGet(Uri url)
        {
            IWifiDataProvider wifiDataProvider = null;
            // A new helper is built on each Get, using the Policy set up by Initialize.
            MonitorHostPlatformHelper monitorHostPlatformHelper = new MonitorHostPlatformHelper(Log, Policy);
            string monitorErrorCodeMessage = null;
            WifiMetrics wifiMetrics = null;
            try
            {
                // Initialize
                wifiDataProvider = monitorHostPlatformHelper.GetHostPlatform();

                // Validate the Host machine adapter setup
                if (wifiDataProvider == null)
                {
                    monitorErrorCodeMessage = "cp-wifi.results.error.unknown-host-platform";
                }
                else if (!wifiDataProvider.IsWifiNetworkInterfaceExists())
                {
                    monitorErrorCodeMessage = "cp-wifi.results.error.wifi-adaptor-not-present";
                }
                else if (!wifiDataProvider.IsConnectedToWifi())
                {
                    monitorErrorCodeMessage = "cp-wifi.results.error.wifi-not-connected";
                }
                else
                {
                    //Gather data into WifiMetrics
                    var gatherWifiData = wifiDataProvider.GatherWifiData();
                    // A null tuple leaves both the metrics and the error code null. Item3 of the
                    // tuple is not read here.
                    if (gatherWifiData != null)
                    {
                        wifiMetrics = gatherWifiData.Item1;
                        monitorErrorCodeMessage = gatherWifiData.Item2;
                    }
                }
            }
            catch (Exception exp)
            {
                // Overwrites any error code set earlier in the try block.
                monitorErrorCodeMessage = "cp-wifi.results.error.unknown-internal-failure";
                Log.Warn($"{GetType().Name}.{nameof(DoGet)} - internal error!{Environment.NewLine}{exp}".ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                //Host machine errors
                if (monitorErrorCodeMessage != null)
                    CurrentMetric.ErrorCode = monitorErrorCodeMessage;
                // Runs on both the success and the exception path; without metrics, the metric
                // keeps only the error code, if one was set.
                if (wifiMetrics != null)
                {
                    CurrentMetric.Channel = wifiMetrics.Channel;
                    CurrentMetric.ConnectDuration = wifiMetrics.ConnectDuration;
                    CurrentMetric.MacAddress = wifiMetrics.MacAddress;
                    CurrentMetric.Ipv4Address = wifiMetrics.Ipv4Address;
                    CurrentMetric.Ipv6Address = wifiMetrics.Ipv6Address;
                    CurrentMetric.Mode = wifiMetrics.Mode;
                    CurrentMetric.LinkQuality = wifiMetrics.LinkQuality;
                    CurrentMetric.ReceivedBytes = wifiMetrics.ReceivedBytes;
                    CurrentMetric.ReceiveRate = wifiMetrics.ReceiveRate;
                    CurrentMetric.Rssi = wifiMetrics.Rssi;
                    CurrentMetric.RssiMax = wifiMetrics.RssiMax;
                    CurrentMetric.SecurityType = wifiMetrics.SecurityType;
                    CurrentMetric.SignalQuality = wifiMetrics.SignalQuality;
                    CurrentMetric.Ssid = wifiMetrics.Ssid;
                    CurrentMetric.SignalStrength = wifiMetrics.SignalStrength;
                    CurrentMetric.TransmitRate = wifiMetrics.TransmitRate;
                    CurrentMetric.TransmittedBytes = wifiMetrics.TransmittedBytes;

                    // The null-conditional makes a null list compare false, so the metric's list
                    // is replaced only when codes are present.
                    if (wifiMetrics.MetricNotFoundStatusErrorCodes?.Count > 0)
                    {
                        CurrentMetric.MetricNotFoundStatusErrorCodes = wifiMetrics.MetricNotFoundStatusErrorCodes;
                    }
                }
            }
        }
    }
}
