/*
 * Sends commands to a local admin daemon over a Unix-domain socket and reads Wi-Fi state from
 * sysfs and nmcli. SendPrivilegedCmd frames each exchange as a 4-byte length followed by UTF-8
 * text, in both directions, and returns an empty string on any failure. ConfigWifi and ServiceCtl
 * send through it and expect a JSON array reply whose first element is "error" or "result"; they
 * log problems rather than throw. StartService and StopService wrap ServiceCtl, while
 * GetWifiProperties pairs the first wireless interface found with a matching nmcli line.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Mono.Unix;
using System.Net.Sockets;
using System.Collections;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public static class Fixme
    {
        /// <summary>
        /// Sizes the receive buffer and caps the announced reply length, so a longer reply is cut
        /// to its first 100,000 bytes.
        /// </summary>
        const int MaxJsonLength = 100_000;
        /// <summary>
        /// Socket timeouts in milliseconds; the reply may take five times as long as sending the
        /// command.
        /// </summary>
        const int MaxSendIoWait = 5_000;
        const int MaxRecvIoWait = 25_000;
        const int FiveSeconds = 5_000;
        const string AdminSock = @"/var/run/mivoria/cp_admin.sock";
        //Linux specific
        const string WifiPrefixDir = @"/sys/class/net";
        const string WifiSuffixDev = "wireless";

        const string NA = "N/A";

        public static string SendPrivilegedCmd(string cmd,  ILoggerWrapper log)
        {
            try
            {
                using (var sock = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                {
                    var ep = new UnixEndPoint(AdminSock);
                    sock.Connect(ep);

                    var cmdBytes = Encoding.UTF8.GetBytes(cmd);

                    // BitConverter writes the length in machine byte order, so the daemon must
                    // read the prefix in that same order.
                    var lengthBytes = BitConverter.GetBytes(cmdBytes.Length);

                    sock.SendTimeout = MaxSendIoWait;
                    sock.Send(lengthBytes);
                    sock.Send(cmdBytes);


                    sock.ReceiveTimeout = MaxRecvIoWait;
                    byte[] returnBytes = new byte[MaxJsonLength];
                    // A first read shorter than 4 bytes is treated as a protocol error.
                    int n = sock.Receive(returnBytes, 4, SocketFlags.None);
                    if (n != 4)
                        throw new InvalidDataException($"expected 4 bytes but got {n}");

                    int returnLength = BitConverter.ToInt32(returnBytes, 0);
                    // A negative length becomes 0, which skips the loop and yields an empty reply;
                    // an announced 150,000 becomes 100,000.
                    returnLength = Math.Min(Math.Max(0, returnLength), MaxJsonLength);
                    // This reads into the buffer from offset 0, over the prefix, looping until
                    // the announced length has arrived or the stream ends.
                    n = 0;
                    while (n < returnLength)
                    {
                        int got = sock.Receive(returnBytes, n, returnLength - n, SocketFlags.None);
                        // A zero-byte read means the daemon closed the connection, which leaves n
                        // short and triggers the error below.
                        if (got == 0)
                            break;
                        n += got;
                    }
                    if (returnLength != n)
                        throw new InvalidDataException($"expected {returnLength} bytes but got {n}");
                    return Encoding.UTF8.GetString(returnBytes.Take(returnLength).ToArray());
                }
            }
            catch (Exception ex)
            {
                // Connect failures, timeouts and framing errors all end here and are logged with
                // code 500; callers then get an empty reply instead of an exception.
                var entry = new ErrorEntry { code = 500, message = $"privileged cmd may have failed. Caught exception: {ex.Message}" };
                if (log != null)
                    log.Error(entry);
            }
            return String.Empty;
        }


        /// <summary>
        /// Sends cmd unchanged and returns true only for a reply shaped like ["result",
        /// {"CONFIG_WIFI": [true, message]}].
        /// </summary>
        public static bool ConfigWifi(ILoggerWrapper log, string cmd)
        {
            bool result = false;
            var reply = SendPrivilegedCmd(cmd, log);

            var errorMessage = string.Empty;

            try
            {
                // dynamic lets Count, indexing and .Value resolve at run time against the parsed
                // JToken.
                dynamic json = JToken.Parse(reply);
                if (json.Count < 2)
                    errorMessage = "reply from cp_admin should be 2+ elements long: " + reply;
                else
                {
                    bool isStringKey = json[0].Type == JTokenType.String;
                    if (isStringKey && json[0].Value == "error")
                        errorMessage = (string)json[1].Value;
                    else if (isStringKey && json[0].Value == "result")
                    {
                        // transform CGW JSon into something resembling what other stuff sends us.
                        var result2 = json[1].ToObject<Dictionary<string, object>>();
                        // A missing CONFIG_WIFI key throws here and is reported through the catch
                        // below.
                        var comp = result2["CONFIG_WIFI"];
                        result = (bool)comp[0].Value;
                        errorMessage = (string)comp[1].Value;
                    }
                    else
                    {
                        errorMessage = (string)("unknown key received: " + json[0].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                // Any non-empty message is logged, including one that the daemon returns alongside
                // a true result.
                if (errorMessage.Length > 0)
                {
                    log.Error(new ErrorEntry { code = 500, message = $"config wifi cmd may have failed. Error message: {errorMessage}" });
                }
            }
            return result;
        }

        public static IWifiProperties GetWifiProperties()
        {

            var devs = Directory
                .GetDirectories(WifiPrefixDir)
                .Select(device => System.IO.Path.Combine(device, WifiSuffixDev))
                .Where(device => File.Exists(device))
            ;

            var result = new WifiProperties();
            // With no wireless interface, status is false and both names are reported as N/A.
            if (devs.Count() == 0)
            {
                result.status = false;
                result.adapterName = NA;
                result.ssid = NA;
                return result;
            }

            var tmp = devs.First();
            // Worked example: "/sys/class/net/wlan0/wireless" loses the prefix and slash to give
            // "wlan0/wireless", then the suffix and slash to give "wlan0".
            var adaptername = tmp.Substring(1 + WifiPrefixDir.Length);
            adaptername = adaptername.Substring(0, adaptername.Length - WifiSuffixDev.Length - 1);

            // capture command output
            var sb = new StringBuilder();
            using (Process p = new Process())
            {
                p.StartInfo.FileName = "/usr/bin/nmcli";
                p.StartInfo.Arguments = "connection";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.OutputDataReceived += (sender, line) => { if (line.Data != null) sb.Append(line.Data).Append('\n'); };
                p.Start();
                p.BeginOutputReadLine();
                // The parameterless WaitForExit after a timely exit lets the redirected output
                // finish reaching the handler; a process still running after five seconds is not
                // waited for, and whatever output has arrived is used.
                if (p.WaitForExit(FiveSeconds))
                    p.WaitForExit();
            }
            var lines = sb.ToString().Split(new char[] { '\n' });

            var status = false;
            var ssid = NA;
            // Matches a line of exactly three whitespace-separated fields whose last field is the
            // adapter name with nothing after it, capturing the first field as the reported SSID.
            var iface = new Regex("^(\\S+)\\s+\\S+\\s+" + adaptername + "$");
            foreach (var line in lines)
            {
                var matches = iface.Match(line);
                if (matches.Success)
                {
                    status = true;
                    ssid = matches.Groups[1].Value;
                    break;
                }
            }
            result.status = status;
            result.ssid = ssid;
            result.adapterName = adaptername;
            return result;
        }

        public static int BitCount(IPAddress addr)
        {
            return new BitArray(addr.GetAddressBytes()).OfType<bool>().Count(bit => bit);
        }

        // stdout is whatever the client send us back in the status, start or stop string
        public static bool ServiceCtl(string action, string serviceName, out bool exitStatus, out string stdout, ILoggerWrapper log)
        {
            var result = false;
            exitStatus = false;
            stdout = "";

            // For action "start" and service "ssh" this builds {"SERVICE_CTL" : ["start","ssh"]}.
            var configwifi = string.Format("{{\"SERVICE_CTL\" : [\"{0}\",\"{1}\"]}}", action, serviceName);
            var reply = Fixme.SendPrivilegedCmd(configwifi, log);

            var errorMessage = string.Empty;

            try
            {
                dynamic json = JToken.Parse(reply);
                if (json.Count < 2)
                    errorMessage = "reply from cp_admin should be 2+ elements long: " + reply;
                else
                {
                    bool isStringKey = json[0].Type == JTokenType.String;
                    if (isStringKey && json[0].Value == "error")
                        errorMessage = (string)json[1].Value;
                    else if (isStringKey && json[0].Value == "result")
                    {
                        // transform CGW JSon into something resembling what other stuff sends us.
                        var result2 = json[1].ToObject<Dictionary<string, object>>();
                        exitStatus = (bool)result2["SERVICE_CTL"][0].Value;
                        stdout = (string)result2["SERVICE_CTL"][1].Value;
                        // Signals only that a result reply was parsed; whether the action itself
                        // succeeded is carried in exitStatus.
                        result = true;
                    }
                    else
                    {
                        errorMessage = (string)("unknown key received: " + json[0].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                if (errorMessage.Length > 0)
                {
                    var entry = new ErrorEntry { code = 500, message = $"cmd {configwifi} may have failed. Error message: {errorMessage}" };
                    if (log != null)
                        log.Error(entry);
                }
            }
            return result;
        }

        public static bool IsServiceRunning(string serviceName, ILoggerWrapper log)
        {
            var exitStatus = false;

            // The answer comes back through the ref argument, so false is returned unless
            // OsDependentWork sets it.
            OsDependentWork.IsServiceRunning(serviceName, ref exitStatus);

            return exitStatus;
        }

       

        public static bool StartService(string servcieName, ILoggerWrapper log)
        {
            bool exitStatus;
            string stdout;
            bool result = ServiceCtl("start", servcieName, out exitStatus, out stdout, log);
            // True only when the reply parsed and the daemon also reported success.
            return result ? exitStatus : false;
        }

        public static bool StopService(string servcieName, ILoggerWrapper log)
        {
            bool exitStatus;
            string stdout;
            bool result = ServiceCtl("stop", servcieName, out exitStatus, out stdout, log);
            return result ? exitStatus : false;
        }
    }
}
