namespace MivoRia.Agent.Foundation.Security
{
    /// <summary>
    /// Client certificates of test definitions, as the core server encodes them.
    /// </summary>
    public static class CertificateUtility
    {
        /// <summary>
        /// Splits an encoded certificate blob into the certificate bytes and its passphrase (null
        /// when the blob holds none). The format is Common.Core's; a blob of another version or
        /// type throws InvalidDataException, an empty one ArgumentException.
        /// </summary>
        public static void DecodeCertificate(byte[] encodedCertData, out byte[] certData, out string certPassphrase)
        {
            MivoRia.Common.Core.Utility.CertificateUtility.DecodeCertificate(encodedCertData, out certData, out certPassphrase);
        }
    }
}
