/*
 * Holds the Kestrel listening settings: timeouts in minutes, HTTP and HTTPS ports, loopback-only
 * binding, per-platform certificate file names and the certificate password, each starting from
 * the nested Default values. After the base Policy constructor runs, the constructor decodes the
 * stored password and then rejects blank certificate file names. Because the setters are private
 * and validation throws, a constructed instance has both file names non-blank.
 */
using MivoRia.Agent.Foundation.Policy;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Text;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal class KestrelWebHostPolicy : Policy, IKestrelWebHostPolicy
    {
        private static class Default
        {
            public const double KeepAliveTimeoutMin = 5.0;
            public const double RequestHeadersTimeoutMin = 5.0;
            /// <summary>
            /// A port of 0 leaves the HTTP listener off in KestrelWebHost.
            /// </summary>
            public const int HttpListenPort = 0;
            public const int HttpsListenPort = 443;
            public const bool ListenLocalHostOnly = false;
            public const string ServerPfxCertificateFilename = "servercert.pfx";
            /// <summary>
            /// An empty password is skipped by the decoding step, so it stays empty.
            /// </summary>
            public const string ServerPfxCertificatePassword = "";
        }

        public double KeepAliveTimeoutMin { get; private set; } = Default.KeepAliveTimeoutMin;
        public double RequestHeadersTimeoutMin { get; private set; } = Default.RequestHeadersTimeoutMin;
        public int HttpListenPort { get; private set; } = Default.HttpListenPort;
        public int HttpsListenPort { get; private set; } = Default.HttpsListenPort;
        public bool ListenLocalHostOnly { get; private set; } = Default.ListenLocalHostOnly;
        public string ServerPfxCertificateFilenameWindows { get; private set; } = Default.ServerPfxCertificateFilename;
        public string ServerPfxCertificateFilenamePosix { get; private set; } = Default.ServerPfxCertificateFilename;
        public string ServerPfxCertificatePassword { get; private set; } = Default.ServerPfxCertificatePassword;

        public KestrelWebHostPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) :
            base(systemPolicy, policyDictionary, null)
        {
            // Decodes whatever value the property holds once the base constructor has finished.
            TemporaryDecodePassword();
            ValidatePolicySettings();
        }

        /// <summary>
        /// The variable name is SectionName, then the system policy's delimiter, then the setting
        /// name, for example X:ServerPfxCertificatePassword for section X and delimiter ':'. The
        /// value found is used as is, without the decoding step.
        /// </summary>
        protected virtual void TemporaryCheckEnvironmentVariableOverrides()
        {
            var variableSuffix = SystemPolicy.ConfigurationEntryPolicyValueDelimiter + "ServerPfxCertificatePassword";
            var envVarName = SectionName + variableSuffix;
            var envVarValue = Environment.GetEnvironmentVariable(envVarName);

            // Blank or whitespace-only values are ignored, and the current password is kept.
            if (!string.IsNullOrWhiteSpace(envVarValue))
            {
                // Overriding this setting is done primarily as an administrative convenience, to
                // avoid having to make any modifications to pre-existing production environments
                // just to control it. But it could also have other uses, if you do not wish to
                // store the setting in plaintext, and instead would take advantage of setting
                // operating system environment variables apart from IISForwarderSVC.
                ServerPfxCertificatePassword = envVarValue;

                Console.WriteLine("ServerPfxCertificatePassword setting overridden by environment variable");
            }
        }

        private void TemporaryDecodePassword()
        {
            var encodedPassword = ServerPfxCertificatePassword;

            // Null, empty or whitespace passwords are returned unchanged.
            if (string.IsNullOrWhiteSpace(encodedPassword))
            {
                return;
            }

            // A value that is not valid Base64 throws FormatException here, inside the
            // constructor.
            var encodedPasswordBytes = Convert.FromBase64String(encodedPassword);
            // The bytes are read as UTF-8, trailing whitespace is trimmed, and the characters are
            // reversed, so a decoded text of "cba " becomes "abc".
            var reversedDecodedChars = Encoding.UTF8.GetString(encodedPasswordBytes).TrimEnd().Reverse().ToArray();
            var decodedPassword = new string(reversedDecodedChars);

            ServerPfxCertificatePassword = decodedPassword;
        }

        /// <summary>
        /// Only the two file names are checked, and ports, timeouts and the password are not
        /// validated.
        /// </summary>
        private void ValidatePolicySettings()
        {
            // Throwing here means no instance is created with a blank Windows file name.
            if (string.IsNullOrWhiteSpace(ServerPfxCertificateFilenameWindows))
            {
                throw new InvalidOperationException($"{SectionName}.ServerPfxCertificateFilenameWindows configuration setting cannot be an empty or whitespace-only string");
            }

            if (string.IsNullOrWhiteSpace(ServerPfxCertificateFilenamePosix))
            {
                throw new InvalidOperationException($"{SectionName}.ServerPfxCertificateFilenamePosix configuration setting cannot be an empty or whitespace-only string");
            }
        }
    }
}
