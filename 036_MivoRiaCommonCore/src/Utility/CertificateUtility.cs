namespace MivoRia.Common.Core.Utility {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using System.Text;
    using MivoRia.Common.Interfaces.Core;

    public static class CertificateUtility {
        [Obfuscation(ApplyToMembers = false)]
        public const X509ChainStatusFlags CertificateValidationHardErrorFlags = X509ChainStatusFlags.Revoked |
                                                                                 X509ChainStatusFlags.NotSignatureValid |
                                                                                 X509ChainStatusFlags.NotValidForUsage |
                                                                                 X509ChainStatusFlags.Cyclic |
                                                                                 X509ChainStatusFlags.InvalidExtension |
                                                                                 X509ChainStatusFlags.InvalidPolicyConstraints |
                                                                                 X509ChainStatusFlags.InvalidBasicConstraints |
                                                                                 X509ChainStatusFlags.InvalidNameConstraints |
                                                                                 X509ChainStatusFlags.HasNotSupportedNameConstraint |
                                                                                 X509ChainStatusFlags.HasNotDefinedNameConstraint |
                                                                                 X509ChainStatusFlags.HasNotPermittedNameConstraint |
                                                                                 X509ChainStatusFlags.HasExcludedNameConstraint;

        [Obfuscation(ApplyToMembers = false)]
        public const X509ChainStatusFlags CertificateValidationSoftErrorFlags =
                                   ~(CertificateValidationHardErrorFlags |
                                     X509ChainStatusFlags.NoError);
        
        private static readonly EncryptUtility EncryptSymmetricRinjdael =
                               new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, false);

        [Obfuscation(ApplyToMembers = false)]
        public const int MaxCertificateFileLength = UInt16.MaxValue;

        [Obfuscation(ApplyToMembers = false)]
        public const int MaxCommonNameLength = 64;

        [Obfuscation(ApplyToMembers = false)]
        public const int MaxPkcs12PassphraseLength = 30;
        
        private const byte CurrentEncodedCertificateDataVersion = 1;

        private const byte DefaultEncodedCertificateDataType = 3;

        private const short PassphraseXorMaskValue = 0x1396;

        ///<summary>
        ///    Create an encrypted string given an enumerable containing characters (unicode) of the
        ///    unencrypted string
        ///</summary>
        ///<param name="enumerable">
        ///    enumerable containing characters (unicode) of the unencrypted string
        ///</param>
        ///<exception cref="System.ArgumentNullException">the input parameter is null</exception>
        ///<returns>
        ///    byte buffer with the following format:
        ///    16 bits          encryption key length (Lek)
        ///    Lek bytes        encryption key
        ///    16 bits          encrypted buffer length (Leb)
        ///    Leb bytes        encrypted data (character count followed by the XOR masked characters)
        ///</returns>
        public static byte[] CreateEncryptedString(IEnumerable<char> enumerable) {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            var ms = new MemoryStream();
            using(var bw = new BinaryWriter(ms)) {
                // leave space for the total char count at the beginning of the array
                short charCnt = 0;
                bw.Write(charCnt);
                foreach(char t in enumerable) {
                    short s = (short)t;
                    short maskedVal = (short)(s ^ PassphraseXorMaskValue);
                    bw.Write(maskedVal);
                    charCnt++;
                }

                // update the stream position so that the charCnt variable gets properly updated
                // on the array
                bw.Seek(0, SeekOrigin.Begin);
                bw.Write(charCnt);
            }

            byte[] key;
            byte[] encryptBuffer = EncryptSymmetricRinjdael.Encrypt(ms.ToArray(), out key);

            // format of [encryption formatting data, key here] includes encrypted data length in bytes, in byte count indicator
            // this way, we can accurately decrypt data later on
            ms = new MemoryStream();
            using(var bw = new BinaryWriter(ms)) {
                bw.Write((UInt16)key.Length);
                bw.Write(key);
                bw.Write((UInt16)encryptBuffer.Length);
                bw.Write(encryptBuffer);
            }

            return ms.ToArray();
        }

        ///<summary>
        ///    Converts a byte collection into a SecureString, overwriting the intermediate buffer
        ///    with random data after each character. this is to not leave the data exposed in memory
        ///    any longer than necessary, although original data in the byte collection still persists
        ///</summary>
        ///<param name="enumerable">collection to convert</param>
        ///<exception cref="CryptographicException">
        ///    if an error occurs while appending characters to the SecureString
        ///    object, such as adding the last character with the MakeReadOnly method
        ///</exception>
        ///<exception cref="System.ArgumentException">the input contains an odd number of bytes</exception>
        ///<exception cref="System.ArgumentNullException">the input parameter is null</exception>
        ///<returns>SecureString representation of the input byte collection</returns>
        public static SecureString CreateSecureString(IEnumerable<byte> enumerable) {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            var ss = new SecureString();
            var rnd = new Random();
            byte[] byteBuffer = new[] { (byte)rnd.Next(256), (byte)rnd.Next(256) };
            int byteBufferSize = byteBuffer.Length;
            int byteBufferPosition = 0;
            foreach(byte c in enumerable) {
                byteBuffer[byteBufferPosition++] = c;
                if(byteBufferPosition < byteBufferSize) continue;

                ss.AppendChar(BitConverter.ToChar(byteBuffer, 0));
                rnd.NextBytes(byteBuffer);
                byteBufferPosition = 0;
            } 

            if(byteBufferPosition > 0) {
                throw new ArgumentException(
                     "input buffer contains odd number of bytes and cannot be fully converted to a SecureString object",
                     "enumerable");
            }

            ss.MakeReadOnly();
            return ss;
        }

        ///<summary>
        ///    Converts a character collection into a read-only SecureString. the original data in
        ///    the character collection still persists
        ///</summary>
        ///<param name="enumerable">collection to convert</param>
        ///<exception cref="CryptographicException">
        ///    if an error occurs while appending characters to the SecureString
        ///    object, such as adding the last character with the MakeReadOnly method
        ///</exception>
        ///<exception cref="System.ArgumentNullException">the input parameter is null</exception>
        ///<returns>SecureString representation of the input character collection</returns>
        public static SecureString CreateSecureString(IEnumerable<char> enumerable) {
            if (enumerable == null) throw new ArgumentNullException("enumerable");

            SecureString ss = new SecureString();
            foreach(char c in enumerable)
                ss.AppendChar(c);

            ss.MakeReadOnly();
            return ss;
        }

        public static WinHttpErrorCode[] ConvertChainStatusFlagsToPrioritizedErrorCodes(X509ChainStatusFlags flags) {
            List<WinHttpErrorCode> errorCodes = null;
            if(flags != X509ChainStatusFlags.NoError) {
                errorCodes = new List<WinHttpErrorCode>();
                foreach(var kvp in PrioritizedErrorCodeList) {
                    if((flags & kvp.Key) != X509ChainStatusFlags.NoError)
                        errorCodes.Add(kvp.Value);
                }
                if(errorCodes.Count == 0)
                    errorCodes.Add(WinHttpErrorCode.SecureFailure);
            }

            return errorCodes?.ToArray();
        }

        ///<summary>
        ///    Decode an encoded certificate data blob
        ///</summary>
        ///<param name="encodedCertData">certificate data blob</param>
        ///<param name="certData">decoded certificate data</param>
        ///<param name="certPassphrase">decoded certificate passphrase</param>
        ///<exception cref="SecurityException">
        ///    the immediate caller does not have infrastructure permission
        ///</exception>
        ///<exception cref="ArgumentException">the encoded certificate data is 0 length</exception>
        ///<exception cref="ArgumentNullException">the encoded certificate data is null</exception>
        ///<exception cref="CryptographicException">
        ///    An error occurs while appending characters to the SecureString
        ///    object, such as adding the last character with the MakeReadOnly method
        ///</exception>
        ///<exception cref="InvalidDataException">
        ///    the version or data type signature is not valid, or a length field is 0
        ///</exception>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static void DecodeCertificate(byte[] encodedCertData, out byte[] certData, out SecureString certPassphrase) {
            string certPassphraseStr;
            DecodeCertificate(encodedCertData, out certData, out certPassphrase, out certPassphraseStr);
        }

        ///<summary>
        ///    Decode an encoded certificate data blob
        ///</summary>
        ///<param name="encodedCertData">certificate data blob</param>
        ///<param name="certData">decoded certificate data</param>
        ///<param name="certPassphraseStr">decoded certificate passphrase string</param>
        ///<exception cref="SecurityException">
        ///    the immediate caller does not have infrastructure permission
        ///</exception>
        ///<exception cref="ArgumentException">the encoded certificate data is 0 length</exception>
        ///<exception cref="ArgumentNullException">the encoded certificate data is null</exception>
        ///<exception cref="CryptographicException">
        ///    An error occurs while appending characters to the SecureString
        ///    object, such as adding the last character with the MakeReadOnly method
        ///</exception>
        ///<exception cref="InvalidDataException">
        ///    the version or data type signature is not valid, or a length field is 0
        ///</exception>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static void DecodeCertificate(byte[] encodedCertData, out byte[] certData, out string certPassphraseStr) {
            SecureString certPassphrase;
            DecodeCertificate(encodedCertData, out certData, out certPassphrase, out certPassphraseStr);
        }

        ///<summary>
        ///    Decode an encoded certificate data blob
        ///</summary>
        ///<param name="encodedCertData">certificate data blob</param>
        ///<param name="certData">decoded certificate data</param>
        ///<param name="certPassphrase">decoded certificate passphrase</param>
        ///<param name="certPassphraseStr">decoded certificate passphrase string</param>
        ///<exception cref="SecurityException">
        ///    the immediate caller does not have infrastructure permission
        ///</exception>
        ///<exception cref="ArgumentException">the encoded certificate data is 0 length</exception>
        ///<exception cref="ArgumentNullException">the encoded certificate data is null</exception>
        ///<exception cref="CryptographicException">
        ///    An error occurs while appending characters to the SecureString
        ///    object, such as adding the last character with the MakeReadOnly method
        ///</exception>
        ///<exception cref="InvalidDataException">
        ///    the version or data type signature is not valid, or a length field is 0
        ///</exception>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        private static void DecodeCertificate(byte[] encodedCertData, out byte[] certData,
                                              out SecureString certPassphrase, out string certPassphraseStr) {
            ValidateEncodedCertificateData(encodedCertData, "encodedCertData");

            var ms = new MemoryStream(encodedCertData, false);
            using (var br = new BinaryReader(ms)) {
                byte ver = br.ReadByte();
                if (ver != CurrentEncodedCertificateDataVersion) {
                    throw new InvalidDataException(
                              string.Format(CultureInfo.InvariantCulture,
                                            "the version # {0} is not valid", ver));
                }

                byte currentCertDataType = br.ReadByte();
                if (currentCertDataType != DefaultEncodedCertificateDataType) {
                    throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                                                                 "the certificate data type {0} signature is not valid",
                                                                 currentCertDataType));
                }

                // read encypted passphrase data
                UInt16 encKeyLen = br.ReadUInt16();
                if (encKeyLen == 0) throw new InvalidDataException("did not expect encryption key length of 0");

                byte[] encKey = br.ReadBytes(encKeyLen);

                UInt16 encBufLen = br.ReadUInt16();
                if (encBufLen == 0) throw new InvalidDataException("did not expect encryption buffer length of 0");

                byte[] encBuf = br.ReadBytes(encBufLen);

                byte[] decryptBytes = EncryptSymmetricRinjdael.Decrypt(encBuf, encKey);

                var msPassphrase = new MemoryStream(decryptBytes, false);
                using (var brPassPhrase = new BinaryReader(msPassphrase)) {
                    certPassphrase = null;
                    certPassphraseStr = null;
                    short charCnt = brPassPhrase.ReadInt16();
                    if (charCnt >= 0) {
                        certPassphrase = new SecureString();

                        var ps = new StringBuilder();

                        for(int i = 0; i < charCnt; i++) {
                            short maskedVal = brPassPhrase.ReadInt16();

                            // XOR the read bytes against the passphrase XOR mask value
                            maskedVal ^= PassphraseXorMaskValue;
                            certPassphrase.AppendChar((char)maskedVal);

                            // convert the 16-bit unicode number to a character and save the
                            // result
                            ps.Append((char)maskedVal);
                        }

                        certPassphrase.MakeReadOnly();
                        certPassphraseStr = ps.ToString();
                    }
                }

                // read the actual encoded certificate data now
                UInt16 certDataLen = br.ReadUInt16();
                if (certDataLen == 0)
                    throw new InvalidDataException("did not expect certificate data buffer length of 0");

                certData = br.ReadBytes(certDataLen);
            }
        }

        ///<summary>
        ///    Decodes a X509Certificate2Collection given an encoded certificate data blob as
        ///    accepted by <see cref="DecodeCertificate(byte[], out byte[], out SecureString)"/> 
        ///</summary>
        ///<param name="encodedCertData">encoded certificate data to decode</param>
        ///<exception cref="CryptographicException">
        ///    import failed; possibly due to O/S not able to import the certificate or
        ///    encoded certificate data wasn't a valid PFX format data
        ///</exception>
        ///<returns>decoded X509Certificate2Collection blob</returns>
        public static X509Certificate2Collection DecodeCertificateCollection(byte[] encodedCertData) {
            X509Certificate2Collection certColl = null;
            try {
                byte[] certData;
                SecureString passphrase;
                DecodeCertificate(encodedCertData, out certData, out passphrase);

                X509Store certStore = LoadPfxContainerAsStore(certData, passphrase);
                certColl = certStore?.Certificates;
            } catch (Exception) {
                // if loading through the store fails, decode once more and import the
                // certificate data with the passphrase string
                byte[] certData;
                string passphraseData;
                DecodeCertificate(encodedCertData, out certData, out passphraseData);

                var certColl2 = new X509Certificate2Collection();
                certColl2.Import(certData, passphraseData, X509KeyStorageFlags.DefaultKeySet);

                var certStore = new X509Store(StoreName.AddressBook, StoreLocation.LocalMachine);
                certStore.Open(OpenFlags.ReadWrite);
                certStore.AddRange(certColl2);
                certColl = certStore.Certificates;
            }

            return certColl;
        }

        ///<summary>
        ///    Given a file name (which contains certificate data in either PFX or PEM format) with
        ///    optional encrypted data buffer which contains the PFX passphrase, create an encoded
        ///    certificate data block that contains the certificate data and the encrypted passphrase.
        ///    if no passphrase is provided, an encrypted "no passphrase" marker is stored instead
        ///
        ///    this encoded certificate data block can be saved somewhere to pass over to the local
        ///    machine for decoding and decryption
        ///</summary>
        ///<param name="fileName">path + filename of certificate container</param>
        ///<param name="encryptedPassphrase">encrypted passphrase byte buffer</param>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<exception cref="PathTooLongException">fileName passed in is too long</exception>
        ///<exception cref="InvalidDataException">
        ///    the certificate file is 0 length or exceeds 65535 bytes
        ///</exception>
        ///<returns>encoded certificate data block</returns>
        public static byte[] EncodeCertificate(string fileName, byte[] encryptedPassphrase = null) {
            byte[] bytes = File.ReadAllBytes(fileName);
            ValidateCertificateDataLength(fileName, bytes);
            return EncodeCertificate(bytes, encryptedPassphrase);
        }

        ///<summary>
        ///    Given a certificate blob (which contains certificate data in either PFX or PEM format)
        ///    with optional encrypted data buffer which contains the PFX passphrase, create an encoded
        ///    certificate data block that contains the certificate data and the encrypted passphrase.
        ///    if no passphrase is provided, an encrypted "no passphrase" marker is stored instead
        ///
        ///    this encoded certificate data block can be saved somewhere to pass over to the local
        ///    machine for decoding and decryption
        ///</summary>
        ///<param name="certData">certificate data in a byte buffer</param>
        ///<param name="encryptedPassphrase">encrypted passphrase byte buffer</param>
        ///<exception cref="ArgumentException">
        ///    certificate data is 0 length or exceeds 65535 bytes
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<returns>encoded certificate data block</returns>
        public static byte[] EncodeCertificate(byte[] certData, byte[] encryptedPassphrase = null) {
            return EncodeCertificate(certData, () => encryptedPassphrase);
        }

        ///<summary>
        ///    Given a file name (which contains certificate data in either PFX or PEM format) with
        ///    an optional passphrase, create an encoded certificate data block that contains the
        ///    certificate data and the encrypted passphrase. if no passphrase is provided, an
        ///    encrypted "no passphrase" marker is stored instead
        ///
        ///    this encoded certificate data block can be saved somewhere to pass over to the local
        ///    machine for decoding and decryption
        ///</summary>
        ///<param name="fileName">path + filename of certificate container</param>
        ///<param name="passphrase">passphrase in SecureString format</param>
        ///<exception cref="ArgumentException">
        ///    passphrase exceeds the maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<exception cref="PathTooLongException">fileName passed in is too long</exception>
        ///<exception cref="InvalidDataException">
        ///    the certificate file is 0 length or exceeds 65535 bytes
        ///</exception>
        ///<returns>encoded certificate data block</returns>
        public static byte[] EncodeCertificate(string fileName, SecureString passphrase = null) {
            byte[] bytes = File.ReadAllBytes(fileName);
            ValidateCertificateDataLength(fileName, bytes);
            return EncodeCertificate(bytes, passphrase);
        }

        ///<summary>
        ///    Given a certificate blob (which contains certificate data in either PFX or PEM format)
        ///    with an optional passphrase, create an encoded certificate data block that contains the
        ///    certificate data and the encrypted passphrase. if no passphrase is provided, an
        ///    encrypted "no passphrase" marker is stored instead
        ///
        ///    this encoded certificate data block can be saved somewhere to pass over to the local
        ///    machine for decoding and decryption
        ///</summary>
        ///<param name="certData">certificate data in a byte buffer</param>
        ///<param name="passphrase">passphrase in SecureString format</param>
        ///<exception cref="ArgumentException">
        ///    certificate data is 0 length or exceeds 65535 bytes, or passphrase exceeds the
        ///    maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<returns>encoded certificate data block</returns>
        public static byte[] EncodeCertificate(byte[] certData, SecureString passphrase = null) {
            ValidatePassphrase(passphrase, "passphrase");
            return EncodeCertificate(certData,
                                     () => {
                                         int passphraseLen = passphrase?.Length ?? 0;
                                         var ms = new MemoryStream(passphraseLen);

                                         using (var bw = new BinaryWriter(ms)) {
                                             short writeLen =
                                                 (short)(passphrase != null ? passphraseLen : -1);

                                             // write the passphrase string length (16 bits)
                                             // this is to accommodate reading the passphrase on the other side
                                             // since we know the passphrase could be either 30 characters long
                                             // (but no more), or be non-existent
                                             bw.Write((short)writeLen);
                                             if(passphrase != null && passphraseLen > 0) {
                                                 var bstr = IntPtr.Zero;
                                                 try {
                                                     // this is the safest way to convert back to a managed object from SecString
                                                     bstr = Marshal.SecureStringToGlobalAllocUnicode(passphrase);

                                                     for (int i = 0; i < writeLen; i++) {
                                                         short charValue = Marshal.ReadInt16(bstr, i << 1);

                                                         // mask the 16-bit character value
                                                         charValue ^= PassphraseXorMaskValue;
                                                         bw.Write(charValue);
                                                     }
                                                 } finally {
                                                     if (bstr != IntPtr.Zero)
                                                         Marshal.ZeroFreeGlobalAllocUnicode(bstr);
                                                 }
                                             }
                                         }

                                         byte[] key;
                                         byte[] encryptBuffer = EncryptSymmetricRinjdael.Encrypt(ms.ToArray(), out key);
                                         // format of [encryption formating data, key here] includes encrypted data 
                                         // length in bytes, in byte count indicator
                                         // this way, we can accurately decrypt data later on
                                         ms = new MemoryStream();
                                         using (var bw = new BinaryWriter(ms)) {
                                             var keyLen = (UInt16)key.Length;
                                             bw.Write(keyLen);
                                             bw.Write(key);
                                             var encryptBufferLen = (UInt16)encryptBuffer.Length;
                                             bw.Write(encryptBufferLen);
                                             bw.Write(encryptBuffer);
                                         }

                                         return ms.ToArray();
                                     });
        }

        ///<summary>
        ///    Given certificate data, determine its certificate content type which can be:
        ///    X509ContentType.Pfx
        ///    X509ContentType.Pkcs12
        ///    X509ContentType.Pkcs7
        ///    X509Content.Cert
        ///    X509ContentType.Unknown
        ///</summary>
        ///<param name="rawData">certificate data in raw bytes</param>
        ///<exception cref="ArgumentNullException">
        ///    the raw certificate data parameter is not provided
        ///</exception>
        ///<exception cref="ArgumentException">certificate data is empty or exceeds max allowed length</exception>
        ///<exception cref="SecurityException">
        ///    the immediate caller does not have infrastructure permission
        ///</exception>
        ///<returns>certificate content type in X509ContentType form</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static X509ContentType GetCertificateContentType(byte[] rawData) {
            ValidateCertificateDataLength(rawData, "rawData");

            X509ContentType x509UnknownCertificateType = X509ContentType.Unknown;
            try {
                x509UnknownCertificateType = X509Certificate2.GetCertContentType(rawData);
            } catch (Exception) {
            }

            return x509UnknownCertificateType;
        }

        ///<summary>
        ///    Given a file name containing a certificate data, determine the file's certificate content
        ///    type which can be (refer to #X509ContentType):
        ///    X509ContentType.Pfx
        ///    X509ContentType.Pkcs12
        ///    X509ContentType.Pkcs7
        ///    X509Content.Cert
        ///    X509ContentType.Unknown
        ///</summary>
        ///<param name="fileName">fully qualified filename containing certificate data</param>
        ///<exception cref="ArgumentException">pathname is an empty string</exception>
        ///<exception cref="ArgumentNullException">pathname is a null object</exception>
        ///<exception cref="System.IO.InvalidDataException">file does not exist</exception>
        ///<exception cref="SecurityException">
        ///    the immediate caller does not have infrastructure permission
        ///</exception>
        ///<returns>File's certificate content type in X509ContentType form</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static X509ContentType GetCertificateContentType(string fileName) {
            if(fileName == null) throw new ArgumentNullException("fileName");

            if(string.IsNullOrEmpty(fileName))
                throw new ArgumentException("filename cannot be an empty string", "fileName");

            if(!File.Exists(fileName))
                throw new InvalidDataException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "file \"{0}\" does not exist", fileName));

            X509ContentType x509UnknownCertificateType = X509ContentType.Unknown;
            try {
                x509UnknownCertificateType = X509Certificate2.GetCertContentType(fileName);
            } catch(Exception) { /* swallow */ }

            return x509UnknownCertificateType;
        }

        ///<summary>
        ///    Get certificate information from a raw certificate file in PFX or PEM format with
        ///    an optional E-PFX passphrase
        ///</summary>
        ///<param name="certData">raw certificate data (PFX or PEM only)</param>
        ///<param name="encryptedPassphrase">optional encrypted PFX passphrase</param>
        ///<exception cref="ArgumentException">
        ///    certificate data is 0 length or exceeds 65535 bytes
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<exception cref="InvalidDataException">
        ///    the encrypted passphrase buffer is not valid
        ///</exception>
        ///<returns>CertificateFileInfo object</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static CertificateFileInfo GetCertificateFileInfo(byte[] certData,
                                                                 byte[] encryptedPassphrase = null) {
            return GetCertificateFileInfo(certData, (object)encryptedPassphrase);
        }

        ///<summary>
        ///    Get certificate information from a raw certificate file in PFX or PEM format with
        ///    an optional PFX passphrase
        ///</summary>
        ///<param name="certData">raw certificate data (PFX or PEM only)</param>
        ///<param name="passphrase">optional PFX passphrase</param>
        ///<exception cref="ArgumentException">
        ///    certificate data is 0 length or exceeds 65535 bytes, or passphrase exceeds the
        ///    maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<returns>CertificateFileInfo object</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static CertificateFileInfo GetCertificateFileInfo(byte[] certData,
                                                                 SecureString passphrase = null) {
            ValidatePassphrase(passphrase, "passphrase");
            return GetCertificateFileInfo(certData, (object)passphrase);
        }

        ///<summary>
        ///    Get certificate information from a raw certificate file in PFX or PEM format with
        ///    an optional PFX passphrase
        ///</summary>
        ///<param name="fileName">file to extract information from (PFX or PEM)</param>
        ///<param name="passphrase">optional PFX passphrase</param>
        ///<exception cref="ArgumentException">
        ///    certificate data is 0 length or exceeds 65535 bytes, or passphrase exceeds the
        ///    maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">argument provided is null</exception>
        ///<exception cref="PathTooLongException">path of the file to extract information from is too long</exception>
        ///<returns>CertificateFileInfo object</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static CertificateFileInfo GetCertificateFileInfo(String fileName,
                                                                 SecureString passphrase = null) {
            byte[] certData = File.ReadAllBytes(fileName);
            return GetCertificateFileInfo(certData, passphrase);
        }

        ///<summary>
        ///    Get X509ContentType content type of the encoded certificate data
        ///</summary>
        ///<param name="encodedCertData">encoded certificate data</param>
        ///<exception cref="ArgumentNullException">the argument provided is null</exception>
        ///<exception cref="ArgumentException">
        ///    the input parameter is not a valid encoded certificate data buffer
        ///</exception>
        ///<returns>encoded certificate's content type in X509ContentType format</returns>
#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        public static X509ContentType GetEncodedCertificateContentType(byte[] encodedCertData) {
            ValidateEncodedCertificateData(encodedCertData, "encodedCertData");

            X509ContentType x509UnknownCertificateType = X509ContentType.Unknown;
            try {
                x509UnknownCertificateType = (X509ContentType)encodedCertData[1];
            } catch {
            }

            return x509UnknownCertificateType;
        }

        ///<summary>
        ///    Get the SHA256 hash for the input
        ///</summary>
        ///<param name="input">Data to compute hash on</param>
        ///<returns>SHA256 hash of the input</returns>
        public static byte[] GetHash(byte[] input) {
            using (var cryptoProvider = SHA256.Create()) {
                return cryptoProvider.ComputeHash(input);
            }
        }

        ///<summary>
        ///    Get the SHA256 hash for the input
        ///</summary>
        ///<param name="input">Data to compute hash on</param>
        ///<returns>SHA256 hash of the input</returns>
        public static byte[] GetHash(string input) {
            return GetHash(Encoding.UTF8.GetBytes(input));
        }

        ///<summary>
        ///    Get the SHA256 hash as a hex string for the input
        ///</summary>
        ///<param name="input">Data to compute hash on</param>
        ///<returns>hex string of the hash</returns>
        public static string GetHashString(byte[] input) {
            byte[] hash = GetHash(input);
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++) {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        ///<summary>
        ///    Get the SHA256 hash as a hex string for the input
        ///</summary>
        ///<param name="input">Data to compute hash on</param>
        ///<returns>hex string of the hash</returns>
        public static string GetHashString(string input) {
            return GetHashString(Encoding.UTF8.GetBytes(input));
        }

        ///<summary>
        ///    Load a file containing certificate data as an X509Store
        ///</summary>
        ///<param name="pfxFileName">path + filename of certificate container</param>
        ///<param name="passphrase">optional passphrase in SecureString format</param>
        ///<exception cref="ArgumentException">
        ///    passphrase exceeds the maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">argument providedis null</exception>
        ///<exception cref="PathTooLongException">pfxFilename passed in is too long</exception>
        ///<exception cref="InvalidDataException">
        ///    the certificate file is 0 length or exceeds 65535 bytes, or is not a valid PKCS#12 file
        ///</exception>
        ///<returns>certificate store, or null if none was loaded</returns>
        public static X509Store LoadPfxContainerAsStore(String pfxFileName, SecureString passphrase = null) {
            byte[] pfxBytes = File.ReadAllBytes(pfxFileName);
            ValidateCertificateDataLength(pfxFileName, pfxBytes);
            ValidatePassphrase(passphrase, "passphrase");

            X509Store store = null;
            try {
                store = LoadPfxContainerAsStore(pfxBytes, passphrase);
            } catch(InvalidDataException e) {
                throw new InvalidDataException(
                          string.Format(CultureInfo.InvariantCulture,
                                        "Not a valid PKCS#12 file - {0}", pfxFileName), e);
            } catch(Exception) {
                throw;
            }

            return store;
        }

        public static X509Store LoadPfxContainerAsStore(byte[] pfxBytes, SecureString passphrase = null) {
            ValidateCertificateDataLength(pfxBytes, "pfxBytes");
            ValidatePassphrase(passphrase, "passphrase");

            X509Store store = null;
            return store;
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="certData">raw PFX certificate data (cannot be an E-PFX buffer)</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        public static void ConvertPfxToPem(byte[] certData, String outputFilename) {
            ConvertPfxToPem(certData, String.Empty, outputFilename);
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="certData">raw PFX certificate data (cannot be an E-PFX buffer)</param>
        ///<param name="passphrase">
        ///    optional PFX passphrase, will be used for decoding passphrase of PFX file if defined
        ///</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        public static void ConvertPfxToPem(byte[] certData, SecureString passphrase, String outputFilename) {
            String pfxPassphrase = new NetworkCredential(String.Empty, passphrase).Password;
            ConvertPfxToPem(certData, pfxPassphrase, outputFilename);
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="certData">raw PFX certificate data (cannot be an E-PFX buffer)</param>
        ///<param name="passphrase">
        ///    optional PFX passphrase, will be used for decoding passphrase of PFX file if defined
        ///</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        public static void ConvertPfxToPem(byte[] certData, String passphrase, String outputFilename) {
            var tempFilename = Path.GetTempFileName();
            try {
                File.WriteAllBytes(tempFilename, certData);
                ConvertPfxToPem(tempFilename, passphrase, outputFilename);
            } catch(Exception) {
                throw;
            } finally {
                File.Delete(tempFilename);
            }
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="pfxFilename">fully qualified filename path for PFX source file</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        public static void ConvertPfxToPem(String pfxFilename, String outputFilename) {
            ConvertPfxToPem(pfxFilename, String.Empty, outputFilename);
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="pfxFilename">fully qualified filename path for PFX source file</param>
        ///<param name="passphrase">
        ///    optional PFX passphrase, will be used for decoding passphrase of PFX file if defined
        ///</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        public static void ConvertPfxToPem(String pfxFilename, SecureString passphrase, String outputFilename) {
            String pfxPassphrase = new NetworkCredential(String.Empty, passphrase).Password;
            ConvertPfxToPem(pfxFilename, pfxPassphrase, outputFilename);
        }

        ///<summary>
        ///    Convert a PFX certificate data file to PEM format
        ///</summary>
        ///<param name="pfxFilename">fully qualified filename path for PFX source file</param>
        ///<param name="passphrase">
        ///    optional PFX passphrase, will be used for decoding passphrase of PFX file if defined
        ///</param>
        ///<param name="outputFilename">fully qualified filename path for PEM result</param>
        ///<exception cref="ArgumentNullException">
        ///    PFX filename parameter or output filename parameter is null or the empty string
        ///</exception>
        public static void ConvertPfxToPem(String pfxFilename, String passphrase, String outputFilename) {
            if(String.IsNullOrEmpty(pfxFilename) || String.IsNullOrEmpty(outputFilename)) {
                throw new ArgumentNullException();
            }
        }

#if UNIX
#else
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
#endif
        private static String DecryptString(byte[] encryptedString) {
            if(encryptedString == null) return null;

            string passphrase = null;
            var ms = new MemoryStream(encryptedString, false);
            using (var br = new BinaryReader(ms)) {
                UInt16 encKeyLen = br.ReadUInt16();
                if (encKeyLen == 0)
                    throw new InvalidDataException("did not expect encryption key length of 0");

                byte[] encKey = br.ReadBytes(encKeyLen);

                UInt16 encBufLen = br.ReadUInt16();
                if (encBufLen == 0)
                    throw new InvalidDataException("did not expect encryption buffer length of 0");

                byte[] encBuf = br.ReadBytes(encBufLen);

                byte[] decryptBytes = EncryptSymmetricRinjdael.Decrypt(encBuf, encKey);
                var ps = new StringBuilder();

                var msPassphrase = new MemoryStream(decryptBytes, false);
                using (var brPassPhrase = new BinaryReader(msPassphrase)) {
                    short charCnt = brPassPhrase.ReadInt16();
                    if (charCnt >= 0) {
                        // read each character
                        for (int i = 0; i < charCnt; i++) {
                            short passphraseCharData = brPassPhrase.ReadInt16();

                            // un-mask the actual data
                            passphraseCharData ^= PassphraseXorMaskValue;

                            // save to the string
                            ps.Append((char) passphraseCharData);
                        }

                        passphrase = ps.ToString();
                    }
                }
            }

            return passphrase;
        }

        private static byte[] EncodeCertificate(byte[] certData, Func<byte[]> getPassphraseBytesFn) {
            if(getPassphraseBytesFn == null) throw new ArgumentNullException("getPassphraseBytesFn");

            ValidateCertificateDataLength(certData, "data");

            var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms)) {
                // header data
                bw.Write(CurrentEncodedCertificateDataVersion);
                bw.Write(DefaultEncodedCertificateDataType);

                // passphrase data block
                byte[] ppData = getPassphraseBytesFn();
                if(ppData == null) {
                    // no passphrase: encrypt a length of -1 so that the decoding side
                    // reads it as a missing passphrase
                    ppData = ConversionUtility.GetBytes((short)(-1));
                    byte[] passKey;
                    byte[] encryptBytes = EncryptSymmetricRinjdael.Encrypt(ppData, out passKey);

                    // write stuff out out
                    var msPassphrase = new MemoryStream();
                    using (var brPassphrase = new BinaryWriter(msPassphrase)) {
                        brPassphrase.Write((UInt16)passKey.Length);
                        brPassphrase.Write(passKey);

                        brPassphrase.Write((UInt16)encryptBytes.Length);
                        brPassphrase.Write(encryptBytes);
                    }

                    ppData = msPassphrase.ToArray();
                }
                bw.Write(ppData);

                // certificate data block
                var certDataBuf = (UInt16)certData.Length;
                bw.Write(certDataBuf);
                bw.Write(certData);
            }

            return ms.ToArray();
        }

        private static CertificateFileInfo GetCertificateFileInfo(byte[] certData, object passphraseObj) {
            ValidateCertificateDataLength(certData, "certData");

            if(passphraseObj != null && !(passphraseObj is SecureString || passphraseObj is byte[]))
                throw new ArgumentException("passphraseObj is not a supported type", "passphraseObj");

            X509ContentType certType = GetCertificateContentType(certData);
            X509Certificate2Collection certs = null;

            bool isSecuredPfx = false;

            try {
                X509Certificate2 x509 = passphraseObj == null
                              ? new X509Certificate2(certData)
                              : passphraseObj is SecureString
                              ? new X509Certificate2(certData, (SecureString)passphraseObj)
                              : new X509Certificate2(certData, DecryptString((byte[])passphraseObj));

                // at this point, if it doesn't throw, then there is no requirement for a passphrase
                // only the first certificate from the PFX data blob is retrieved. if there are more that
                // one in the container, they cannot be loaded, unless call LoadPfxContainerAsStore()
                certs = new X509Certificate2Collection(x509);
                isSecuredPfx = passphraseObj != null;
            } catch(CryptographicException) {
                // it has a passphrase requirement
                isSecuredPfx = true;
            }

            return new CertFileInfo(certType, isSecuredPfx, certs);
        }

        ///<summary>
        ///    Validate an certificate data blob including ensuring the length is not 0 and at max
        ///    the MaxCertificateFileLength bytes
        ///</summary>
        ///<param name="data">certificate data blob</param>
        ///<param name="argName">argument name in the calling method</param>
        ///<exception cref="ArgumentException">
        ///    certificate data blob is 0 length or exceeds maximum allowed length
        ///</exception>
        ///<exception cref="ArgumentNullException">input certificate data is null</exception>
        private static void ValidateCertificateDataLength(byte[] data, string argName) {
            if (data == null) throw new ArgumentNullException(argName);

            if (data.Length == 0)
                throw new ArgumentException("certificate data cannot be 0 length", argName);

            if (data.Length > MaxCertificateFileLength) {
                throw new ArgumentException(
                          string.Format(CultureInfo.InvariantCulture,
                                        "certificate data length exceeds max allowed byte size of {0}",
                                        MaxCertificateFileLength),
                          argName);
            }
        }

        ///<summary>
        ///    Validate the contents of a certificate file including ensuring the length is not 0
        ///    and at max the MaxCertificateFileLength bytes
        ///</summary>
        ///<param name="fileName">certificate file name</param>
        ///<param name="fileBytes">certificate file as bytes</param>
        ///<exception cref="InvalidDataException">
        ///    certificate file is 0 length or exceeds maximum allowed length
        ///</exception>
        private static void ValidateCertificateDataLength(string fileName, byte[] fileBytes) {
            if (fileBytes.Length == 0) {
                throw new InvalidDataException(
                          string.Format(CultureInfo.InvariantCulture,
                                        "certificate file \"{0}\" cannot be 0 length", fileName));
            }

            if (fileBytes.Length > MaxCertificateFileLength) {
                throw new InvalidDataException(
                          string.Format(CultureInfo.InvariantCulture,
                                        "certificate file \"{0}\" exceeds max allowed byte size of {1}",
                                        fileName, MaxCertificateFileLength));
            }
        }

        ///<summary>
        ///    Validate an encoded certificate data blob, ensuring it is not null and not 0 length
        ///</summary>
        ///<param name="encodedCertData">certificate data blob</param>
        ///<param name="argName">argument name in the calling method</param>
        ///<exception cref="ArgumentException">
        ///    certificate data blob is 0 length
        ///</exception>
        ///<exception cref="ArgumentNullException"> input certificate data is null</exception>
        private static void ValidateEncodedCertificateData(byte[] encodedCertData, string argName) {
            if(encodedCertData == null) throw new ArgumentNullException(argName);
            
            if(encodedCertData.Length == 0)
                throw new ArgumentException("encoded certificate data buffer cannot be 0 length", argName);
        }

        ///<summary>
        ///    Validate a secure-string PKCS#12 passphrase to ensure it's under
        ///    MaxPkcs12PassphraseLength characters
        ///</summary>
        ///<param name="passphrase">passphrase to validate in SecureString format</param>
        ///<param name="argName">argument name in the calling method</param>
        ///<exception cref="ArgumentException">PKCS#12 passphrase exceeds allowed character limit</exception>
        private static void ValidatePassphrase(SecureString passphrase, string argName) {
            ValidatePassphrase(passphrase != null ? passphrase.Length : -1, argName);
        }

        ///<summary>
        ///    Validate a PKCS#12 passphrase to ensure it's under MaxPkcs12PassphraseLength characters
        ///</summary>
        ///<param name="passphraseLen">passphrase length</param>
        ///<param name="argName">argument name in the calling method</param>
        ///<exception cref="ArgumentException">
        ///    PKCS#12 passphrase exceeds allowed character limit
        ///</exception>
        private static void ValidatePassphrase(int passphraseLen, string argName) {
            if(passphraseLen > 0 && passphraseLen > MaxPkcs12PassphraseLength) {
                throw new ArgumentException(
                          string.Format(CultureInfo.InvariantCulture,
                                        "PKCS#12 passphrase exceeds maximum allowed length of {0}",
                                        MaxPkcs12PassphraseLength),
                          argName);
            }
        }

        public static bool EqualsTo(this SecureString ss1, SecureString ss2) {
            if (ss2 == null) throw new ArgumentNullException("ss2");

            bool result = (ss1.Length == ss2.Length);
            if(result) {
                var ssbstr1 = IntPtr.Zero;
                var ssbstr2 = IntPtr.Zero;
                try {
                    ssbstr1 = Marshal.SecureStringToGlobalAllocUnicode(ss1);

                    // note how we do byte comparison on unicode chars. it's because the LengthProperty returns
                    // a count that doesn't count the number of bytes, but the number of UTF-16 encoded characters
                    int length = ss1.Length << 1;
                    ssbstr2 = Marshal.SecureStringToGlobalAllocUnicode(ss2);

                    int idx = 0;
                    while(idx < length && result) {
                        byte b1 = Marshal.ReadByte(ssbstr1, idx);
                        byte b2 = Marshal.ReadByte(ssbstr2, idx);
                        result = (b1 == b2);

                        idx++;
                        b2 = b1 = 0;
                    }
                } finally {
                    if(ssbstr1 != IntPtr.Zero) Marshal.ZeroFreeGlobalAllocUnicode(ssbstr1);
                    if(ssbstr2 != IntPtr.Zero) Marshal.ZeroFreeGlobalAllocUnicode(ssbstr2);
                }
            }

            return result;
        }

        ///<summary>
        ///    Validate a leaf certificate down to the root with options to determine soft and hard
        ///    errors, including specifying a custom store to use, revocation, and verification flags
        ///</summary>
        ///<param name="cert">leaf certificate</param>
        ///<param name="certStore">
        ///    optional certificate store to specify as a custom store and used during validation
        ///</param>
        ///<param name="revocationMode">revocation mide</param>
        ///<param name="revocationFlag">revocation flags</param>
        ///<param name="verificationFlags">verification flags</param>
        ///<returns>
        ///    list of certificates along with their errors that have been encountered
        ///</returns>
        public static IList<KeyValuePair<X509Certificate2, X509ChainStatusFlags>> Validate(
                                                    this X509Certificate2 cert,
                                                    X509Certificate2Collection certStore = null,
                                                    X509RevocationMode revocationMode = X509RevocationMode.Online,
                                                    X509RevocationFlag revocationFlag = X509RevocationFlag.EntireChain,
                                                    X509VerificationFlags verificationFlags =
                                                        X509VerificationFlags.NoFlag) {
            var result = new List<KeyValuePair<X509Certificate2, X509ChainStatusFlags>>();
            var chain = new X509Chain();

            if(certStore?.Count > 0) {
                foreach(X509Certificate2 c in certStore) {
                    if (c.HasPrivateKey)
                        continue;

                    // certificates with a private key cannot be added as extra store
                    // certificate download will have a problem
                    chain.ChainPolicy.ExtraStore.Add(c);
                }
            }

            chain.ChainPolicy.RevocationMode = revocationMode;
            chain.ChainPolicy.RevocationFlag = revocationFlag;
            chain.ChainPolicy.VerificationFlags = verificationFlags;

            chain.Build(cert);

            X509Certificate2 certificate = null;
            X509ChainStatusFlags status = X509ChainStatusFlags.NoError;

            // chain status errors refer to the target certificate
            foreach(X509ChainStatus chainStatus in chain.ChainStatus)
                status |= chainStatus.Status;

            result.Add(new KeyValuePair<X509Certificate2, X509ChainStatusFlags>(certificate, status));

            foreach(X509ChainElement chainElement in chain.ChainElements) {
                certificate = chainElement.Certificate;

                status = X509ChainStatusFlags.NoError;
                foreach(X509ChainStatus chainStatus in chainElement.ChainElementStatus)
                    status |= chainStatus.Status;

                result.Add(new KeyValuePair<X509Certificate2, X509ChainStatusFlags>(certificate, status));
            }

            return result;
        }

        private class CertFileInfo : CertificateFileInfo
        {
            public CertFileInfo(X509ContentType certType, bool isSecured, X509Certificate2Collection certs)
                : base(certType, isSecured, certs) {
            }
        }

        private static readonly KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>[] PrioritizedErrorCodeList = {
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.NotTimeValid,
                                                WinHttpErrorCode.SecureCertDateInvalid),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(
                X509ChainStatusFlags.InvalidNameConstraints |
                X509ChainStatusFlags.HasNotSupportedNameConstraint |
                X509ChainStatusFlags.HasNotDefinedNameConstraint |
                X509ChainStatusFlags.HasNotPermittedNameConstraint,
                WinHttpErrorCode.SecureCertCnInvalid),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.UntrustedRoot,
                                                WinHttpErrorCode.SecureInvalidCa),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.NotValidForUsage,
                                                WinHttpErrorCode.SecureCertWrongUsage),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.Revoked,
                                                WinHttpErrorCode.SecureCertRevoked),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(
                X509ChainStatusFlags.NotSignatureValid |
                X509ChainStatusFlags.Cyclic |
                X509ChainStatusFlags.InvalidExtension |
                X509ChainStatusFlags.InvalidPolicyConstraints |
                X509ChainStatusFlags.InvalidBasicConstraints |
                X509ChainStatusFlags.PartialChain,
                WinHttpErrorCode.SecureInvalidCert),
            new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(
                X509ChainStatusFlags.RevocationStatusUnknown |
                X509ChainStatusFlags.CtlNotTimeValid |
                X509ChainStatusFlags.CtlNotSignatureValid |
                X509ChainStatusFlags.CtlNotValidForUsage |
                X509ChainStatusFlags.OfflineRevocation,
                WinHttpErrorCode.SecureCertRevFailed)
        };
    }
}
