/*
 * Contract for a platform Wi-Fi reader; MonitorTestSession calls the two checks in order before
 * GatherWifiData.
 */
using MivoRia.Agent.Monitor.Domain.DataTypes;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal interface IWifiDataProvider
    {
        bool IsWifiNetworkInterfaceExists();
        bool IsConnectedToWifi();
        Tuple<WifiMetrics, string, List<string>> GatherWifiData();
    }
}
