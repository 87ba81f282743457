using MivoRia.Agent.Foundation.Security;
using MivoRia.Common.Core.Utility;
using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
    internal class LegacyEncryptionProvider
        : IEncryptionProvider
    {
        protected const string UnimplementedReason = "Not yet needed.";

        /// <summary>
        /// Virtual so a subclass can supply its own utility. The constructor still assigns the base
        /// one.
        /// </summary>
        protected virtual EncryptUtility LegacyEncryptUtility { get; }

        /// <summary>
        /// Every instance builds its utility with AES_256 and the flag true, so all instances
        /// decrypt with the same settings.
        /// </summary>
        public LegacyEncryptionProvider ()
        {
            // This is not great - although having multiple providers could be useful, it'd be
            // nicer to drive this by configuration. I see no point in changing it, however, at this
            // time.

            LegacyEncryptUtility = new EncryptUtility (EncryptUtility.Choice.SymmetricRijndael, 256, true);
        }

        /// <summary>
        /// Passes data and key straight to the utility; no argument checks happen here.
        /// </summary>
        public string Decrypt (byte [] encryptedData, byte [] key)
        {
            return LegacyEncryptUtility.DecryptString (encryptedData, key);
        }

        public string Decrypt (string inputDatFile, string keyFile)
        {
            throw new NotImplementedException (UnimplementedReason);
        }

        public (byte [], byte []) Encrypt (string plainText)
        {
            throw new NotImplementedException (UnimplementedReason);
        }

        public void Encrypt (string plainText, string outputDatFile, string keyFile)
        {
            throw new NotImplementedException (UnimplementedReason);
        }
    }
}
