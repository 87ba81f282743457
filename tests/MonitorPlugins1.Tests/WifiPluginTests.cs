using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The Wi-Fi plug-in (MivoRia.Agent.Monitor.Plugins.WifiTestMonitor) reads the link from the agent's iw/nmcli wrappers
/// at /opt/MivoRia/Agent/Plugins/Native/Wifi (its RunExternalCommand). There is no radio here, so the test puts
/// wrappers there that print recorded iw/nmcli output of a connected adapter; the metrics come from the plug-in's own
/// parsing. Needs root (writes under /opt).
/// </summary>
public class WifiPluginTests : IDisposable
{
    /// <summary>
    /// The fixed path the plug-in runs its wrappers from. Writing here needs root.
    /// </summary>
    private const string WrapperDir = "/opt/MivoRia/Agent/Plugins/Native/Wifi";

    /// <summary>
    /// Keys are the exact argument strings ("$*") the plug-in passes. If the plug-in calls with
    /// other arguments, the wrapper exits 1.
    /// </summary>
    private static readonly Dictionary<string, string> Iw = new()
    {
        ["dev"] = "phy#0\n\tInterface wlan0\n\t\tifindex 3\n\t\ttype managed\n",
        ["dev wlan0 link"] = "Connected to 14:cc:20:e1:d2:f0 (on wlan0)\n\tSSID: probe-net\n\tfreq: 5180\n\tsignal: -52 dBm\n\trx bitrate: 526.6 MBit/s\n\ttx bitrate: 585.0 MBit/s\n",
        ["dev wlan0 info"] = "Interface wlan0\n\tifindex 3\n\ttype managed\n\tchannel 36 (5180 MHz), width: 80 MHz\n",
        ["dev wlan0 station dump"] = "Station 14:cc:20:e1:d2:f0 (on wlan0)\n\trx bytes:\t123456\n\ttx bytes:\t65432\n\tsignal:  \t-52 dBm\n" +
                                     "\ttx bitrate:\t585.0 MBit/s\n\trx bitrate:\t526.6 MBit/s\n\tconnected time:\t1234 seconds\n",
    };

    private static readonly Dictionary<string, string> Nmcli = new()
    {
        ["-t -m tabular -f GENERAL.CONNECTION device show wlan0"] = "probe-net\n",
        ["-f IP4.ADDRESS device show wlan0"] = "IP4.ADDRESS[1]:                         192.168.50.23/24\n",
        ["-f IP6.ADDRESS device show wlan0"] = "IP6.ADDRESS[1]:                         fe80::1234:5678:9abc:def0/64\n",
        ["-t -f SECURITY device wifi list ifname wlan0 bssid 14:cc:20:e1:d2:f0"] = "WPA2\n",
        ["-m tabular -t -f active,signal,in-use device wifi"] = "no:40: \nyes:72:*\n",
    };

    [Fact]
    public void ConnectedAdapter_GivesLinkMetrics()
    {
        WriteWrapper("CP_iw", Iw);
        WriteWrapper("CP_nmcli", Nmcli);
        using var director = PluginHost.Director("WifiTestMonitor");

        var data = PluginHost.Metric(director.TemporaryDirectDispatchTest(new Uri("cp-wifi://localhost"), PluginHost.Caps()));

        Assert.False(data.ContainsKey("common.results.waterfall.error-code"), data.GetValueOrDefault("common.results.waterfall.error-code")?.ToString());
        Assert.Equal("probe-net", data["cp-wifi.results.ssid"].ToString().Trim());
        Assert.Equal("14:cc:20:e1:d2:f0", data["cp-wifi.results.mac"].ToString().ToLowerInvariant());
        Assert.Equal("58/70", data["cp-wifi.results.link-quality"].ToString());
        // "WPA2" from nmcli is reported in the plug-in's own casing, "Wpa2".
        Assert.Equal("Wpa2", data["cp-wifi.results.security-type"].ToString());
        // The channel comes from the "channel 36 (5180 MHz)" line of "dev wlan0 info".
        Assert.Equal("36", data["cp-wifi.results.channel"].ToString());
        Assert.Equal("192.168.50.23", data["cp-wifi.results.ipv4.address"].ToString());
    }

    [Fact]
    public void NoWirelessInterface_GivesAdaptorNotPresent()
    {
        // Empty "iw dev" output lists no interface, and nmcli answers nothing.
        WriteWrapper("CP_iw", new Dictionary<string, string> { ["dev"] = "" });
        WriteWrapper("CP_nmcli", new Dictionary<string, string>());
        using var director = PluginHost.Director("WifiTestMonitor");

        var data = PluginHost.Metric(director.TemporaryDirectDispatchTest(new Uri("cp-wifi://localhost"), PluginHost.Caps()));

        Assert.Equal("cp-wifi.results.error.wifi-adaptor-not-present", data["common.results.waterfall.error-code"]);
    }

    /// <summary>
    /// xUnit creates a new instance per test, so the wrappers are removed after each test. The
    /// directory stays.
    /// </summary>
    public void Dispose()
    {
        File.Delete(Path.Combine(WrapperDir, "CP_iw"));
        File.Delete(Path.Combine(WrapperDir, "CP_nmcli"));
    }

    /// <summary>A wrapper that prints the recorded output for its arguments (exit 1 for others).</summary>
    private static void WriteWrapper(string name, Dictionary<string, string> outputs)
    {
        Directory.CreateDirectory(WrapperDir);
        // Each single quote in a value becomes '\'' so it survives the shell quoting. printf '%s'
        // adds no newline of its own.
        var cases = string.Concat(outputs.Select(o => $"  '{o.Key}') printf '%s' '{o.Value.Replace("'", "'\\''")}' ;;\n"));
        var path = Path.Combine(WrapperDir, name);
        File.WriteAllText(path, $"#!/bin/sh\ncase \"$*\" in\n{cases}  *) exit 1 ;;\nesac\n");
        // Mode 0700: only the owner, root here, may run the wrapper.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }
}
