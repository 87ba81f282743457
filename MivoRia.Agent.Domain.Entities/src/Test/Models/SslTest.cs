/*
 * Holds a certificate thumbprint and a public key thumbprint on BaseTest, each forwarded by an
 * explicit ISslTestMutable member.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class SslTest : BaseTest, ISslTest, ISslTestMutable
    {
        /// <summary>
        /// Does nothing beyond running BaseTest's parameterless constructor.
        /// </summary>
        public SslTest()
        {
        }

        /// <summary>
        /// Stored as plain text, with no check of length, case or hex format.
        /// </summary>
        public string CertificateThumbprint { get; set; }

        public string PublicKeyThumbprint { get; set; }

        #region Implementation of ISslTestMutable
        string ISslTestMutable.CertificateThumbprint
        {
            get => CertificateThumbprint;
            set => CertificateThumbprint = value;
        }

        string ISslTestMutable.PublicKeyThumbprint
        {
            get => PublicKeyThumbprint;
            set => PublicKeyThumbprint = value;
        }
        #endregion

    }
}
