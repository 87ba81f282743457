/*
 * Lists monitor scheme ids as "cp-" strings, grouped by test family. Within a family, the base id
 * is extended with a hyphenated variant suffix, so "cp-dns" becomes "cp-dns-direct-tcp". The FTP,
 * IMAP, MQTT and SMTP families also have ids that append "s" directly ("cp-ftps", "cp-imaps",
 * "cp-mqtts", "cp-smtps"). Several base ids reappear as the leading segment of keys elsewhere in
 * this namespace, such as "cp-ftp.results.error.".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class MonitorSchemeIds
    {
        // Test DNS
        public const string DnsSchemeId = "cp-dns";
        /// <summary>
        /// The DNS variants add "-direct", "-exp" or "-trace", each optionally followed by "-tcp".
        /// </summary>
        public const string DnsDirectSchemeId = "cp-dns-direct";
        public const string DnsDirectTcpSchemeId = "cp-dns-direct-tcp";
        public const string DnsExperienceSchemeId = "cp-dns-exp";
        public const string DnsExperienceTcpSchemeId = "cp-dns-exp-tcp";
        public const string DnsTraceSchemeId = "cp-dns-trace";
        public const string DnsTraceTcpSchemeId = "cp-dns-trace-tcp";

        // Test FTP
        public const string FtpSchemeId = "cp-ftp";
        public const string FtpSecureSchemeId = "cp-ftps";
        /// <summary>
        /// Differs from FtpSecureSchemeId only in where the s goes, "cp-sftp" versus "cp-ftps", so
        /// the two are separate ids.
        /// </summary>
        public const string SecureFtpSchemeId = "cp-sftp";

        // Test IMAP
        public const string ImapSchemeId = "cp-imap";
        public const string ImapSecureSchemeId = "cp-imaps";

        // Test MQTT
        public const string MqttSchemeId = "cp-mqtt";
        /// <summary>
        /// MQTT has both "cp-mqtts" and "cp-mqtt-tls", plus the websocket forms "cp-mqtt-ws" and
        /// "cp-mqtt-wss". Each is a distinct string.
        /// </summary>
        public const string MqttsSchemeId = "cp-mqtts";
        public const string MqttTcpSchemeId = "cp-mqtt-tcp";
        public const string MqttTlsSchemeId = "cp-mqtt-tls";
        public const string MqttWebSocketSchemeId = "cp-mqtt-ws";
        public const string MqttSecureWebSocketSchemeId = "cp-mqtt-wss";


        // Test Mobile
        public const string MobileBaseSchemeId = "cp-mobile";
        /// <summary>
        /// Mobile, Playwright and Puppeteer share one shape: a base id plus derived ids ending in
        /// "-http" or "-https", rather than a bare trailing "s".
        /// </summary>
        public const string MobileSchemeId = "cp-mobile-http";
        public const string MobileSecureSchemeId = "cp-mobile-https";

        // Test NTP
        public const string NtpSchemeId = "cp-ntp";

        // Test Ping
        public const string PingSchemeId = "cp-ping";
        public const string PingTcpSchemeId = "cp-ping-tcp";
        public const string PingUdpSchemeId = "cp-ping-udp";

        // Test Playwright
        public const string PlaywrightBaseSchemeId = "cp-playwright";
        public const string PlaywrightSchemeId = "cp-playwright-http";
        public const string PlaywrightSecureSchemeId = "cp-playwright-https";

        // Test Puppeteer
        public const string PuppeteerBaseSchemeId = "cp-puppeteer";
        public const string PuppeteerSchemeId = "cp-puppeteer-http";
        public const string PuppeteerSecureSchemeId = "cp-puppeteer-https";

        // Test SMTP
        public const string SmtpSchemeId = "cp-smtp";
        public const string SmtpSecureSchemeId = "cp-smtps";

        // Test SSH
        public const string SshSchemeId = "cp-ssh";

        // Test SSL
        public const string SslSchemeId = "cp-ssl";

        // Test Traceroute
        public const string TraceRouteSchemeId = "cp-traceroute";
        public const string TraceRouteTcpSchemeId = "cp-traceroute-tcp";
        public const string TraceRouteUdpSchemeId = "cp-traceroute-udp";
        public const string TraceRouteSackSchemeId = "cp-traceroute-sack";
        /// <summary>
        /// The traceroute variants append "-tcp", "-udp", "-sack" or "-quic" to the bare base id
        /// "cp-traceroute".
        /// </summary>
        public const string TraceRouteQuicSchemeId = "cp-traceroute-quic";

        // Test Transport
        public const string TransportSchemeId = "cp-transport";
        public const string TransportTcpSchemeId = "cp-transport-tcp";
        /// <summary>
        /// "cp-transport-tcps" appends "s" to the transport name, unlike the "-https" form of the
        /// browser ids.
        /// </summary>
        public const string TransportTcpsSchemeId = "cp-transport-tcps";
        public const string TransportUdpSchemeId = "cp-transport-udp";

        // Test WiFi
        public const string WifiSchemeId = "cp-wifi";

    }
}
