// Replaces the in-house fork of FluentFTP, whose IFtpClient split Connect() into the phases
// ConnectFtpSecureSetupConnection, ...SetSocketOption, ...Handshake, ...DetectFtpServer,
// ...ExplicitConnection / ...ImplicitConnection, ...Authentication and ...EndConnection.
// Stock FluentFTP 33.0.3 runs them all inside Connect(): the TLS phase of the chosen mode
// (ExplicitConnection or ImplicitConnection, the span the plug-in times as SSL) calls Connect(),
// the other phases do nothing. The SSL time therefore covers the whole connect.
namespace FluentFTP
{
    public static class FtpClientPhaseExtensions
    {
        public static void ConnectFtpSecureSetupConnection(this IFtpClient client) { }

        public static void ConnectFtpSecureSetSocketOption(this IFtpClient client) { }

        public static void ConnectFtpSecureHandshake(this IFtpClient client) { }

        public static void ConnectFtpSecureDetectFtpServer(this IFtpClient client) { }

        /// <summary>Explicit FTPS: connect, AUTH TLS, log in (stock Connect with EncryptionMode Explicit).</summary>
        public static void ConnectFtpSecureExplicitConnection(this IFtpClient client) => client.Connect();

        /// <summary>Implicit FTPS: TLS from the first byte, then log in (stock Connect with EncryptionMode Implicit).</summary>
        public static void ConnectFtpSecureImplicitConnection(this IFtpClient client) => client.Connect();

        public static void ConnectFtpSecureAuthentication(this IFtpClient client) { }

        public static void ConnectFtpSecureEndConnection(this IFtpClient client) { }
    }
}
