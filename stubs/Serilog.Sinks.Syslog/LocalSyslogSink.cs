// Replaces Serilog.Sinks.Syslog (package not served): LocalSyslog(...) writes each event as an
// RFC 3164 message (facility local0) to the local syslog socket /dev/log.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class SyslogLoggerConfigurationExtensions
    {
        public static LoggerConfiguration LocalSyslog(this LoggerSinkConfiguration loggerSinkConfig, string appName = null,
            ITextFormatter formatter = null, LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose, string socketPath = "/dev/log")
        {
            formatter ??= new MessageTemplateTextFormatter("{Message}{NewLine}{Exception}");
            return loggerSinkConfig.Sink(new Serilog.Sinks.Syslog.LocalSyslogSink(appName ?? AppDomain.CurrentDomain.FriendlyName, formatter, socketPath), restrictedToMinimumLevel);
        }
    }
}

namespace Serilog.Sinks.Syslog
{
    public sealed class LocalSyslogSink : ILogEventSink, IDisposable
    {
        /// <summary>
        /// The facility is fixed to local0 here, while the library's LocalSyslog takes a facility
        /// argument that defaults to local0.
        /// </summary>
        private const int LocalFacility0 = 16;
        private readonly string _tag;
        private readonly ITextFormatter _formatter;
        private readonly string _socketPath;
        private readonly object _sync = new object();
        private Socket _socket;

        public LocalSyslogSink(string appName, ITextFormatter formatter, string socketPath)
        {
            _tag = $"{appName}[{Environment.ProcessId}]";
            _formatter = formatter;
            _socketPath = socketPath;
        }

        public void Emit(LogEvent logEvent)
        {
            var text = new StringWriter();
            _formatter.Format(logEvent, text);
            var priority = LocalFacility0 * 8 + Severity(logEvent.Level);
            var local = logEvent.Timestamp.ToLocalTime();
            var timestamp = $"{local.ToString("MMM", System.Globalization.CultureInfo.InvariantCulture)} {local.Day,2} {local:HH:mm:ss}";
            var payload = Encoding.UTF8.GetBytes($"<{priority}>{timestamp} {_tag}: {text.ToString().TrimEnd()}");
            lock (_sync)
            {
                try
                {
                    if (_socket == null)
                    {
                        _socket = new Socket(AddressFamily.Unix, SocketType.Dgram, ProtocolType.Unspecified);
                        _socket.Connect(new UnixDomainSocketEndPoint(_socketPath));
                    }
                    _socket.Send(payload);
                }
                catch (SocketException e)
                {
                    // No syslog daemon listening: the event is dropped and the socket retried next time.
                    SelfLog.WriteLine("Syslog socket {0} unavailable: {1}", _socketPath, e.Message);
                    _socket?.Dispose();
                    _socket = null;
                }
            }
        }

        private static int Severity(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => 2,
            LogEventLevel.Error => 3,
            LogEventLevel.Warning => 4,
            LogEventLevel.Information => 6,
            _ => 7
        };

        public void Dispose()
        {
            lock (_sync)
            {
                _socket?.Dispose();
                _socket = null;
            }
        }
    }
}
