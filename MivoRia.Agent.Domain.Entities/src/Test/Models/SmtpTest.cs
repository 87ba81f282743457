/*
 * Holds SMTP test settings on BaseTest: an authentication scheme, client certificate bytes with a
 * passphrase and an AvailableFtpTestFlag value. The scheme and flags are written through their
 * feature interfaces and the certificate members through ISmtpTestMutable, and each of them
 * forwards to the same auto-property.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class SmtpTest : BaseTest, ISmtpTest, ISmtpTestMutable
    {
        /// <summary>
        /// A System.Net flags enum, so several schemes can be combined in one value.
        /// </summary>
        public AuthenticationSchemes AuthenticationMethodTypeId { get; set; }

        /// <summary>
        /// Kept as the list passed in, without a copy.
        /// </summary>
        public IReadOnlyList<byte> CertificateData { get; set; }

        public TestPassword CertificatePassphrase { get; set; }

        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #region Implementation of ISmtpTestMutable

        AuthenticationSchemes IAuthenticationMethodTypeIdFeatureMutable.AuthenticationMethodTypeId
        {
            get => AuthenticationMethodTypeId;
            set => AuthenticationMethodTypeId = value;
        }

        IReadOnlyList<byte> ISmtpTestMutable.CertificateData
        {
            get => CertificateData;
            set => CertificateData = value;
        }

        TestPassword ISmtpTestMutable.CertificatePassphrase
        {
            get => CertificatePassphrase;
            set => CertificatePassphrase = value;
        }

        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }
        #endregion

    }
}
