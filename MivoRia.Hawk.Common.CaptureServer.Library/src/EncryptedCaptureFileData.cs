/*
 * Hybrid encryption envelope for capture data. The payload is encrypted with a Rijndael key and
 * IV, and that key is wrapped with the RSA public key of a capture certificate. Read and Write
 * serialize only the ciphertext, the wrapped key and the IV after the base version header; the
 * certificate and plaintext fields live only in memory. Decrypt tries the private key of each
 * capture certificate, newest expiry first, until one unwraps the key and decrypts the payload. It
 * can optionally parse the result as a CaptureFileData.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    public class EncryptedCaptureFileData: BaseVersionedData, IBinaryReaderWriter, IEquatable<EncryptedCaptureFileData>, IRandomize
    {
        public const byte   CurrentVersionValue         = 1;
        public const string   RandomizeVersionKey     = "EncryptedCaptureFileData.Version";
        public const string CertificateNotFoundExceptionMessage = "Certificate not found";
        public const string CertificateIdentifierString = "capture";
        public const string ClassName = nameof(EncryptedCaptureFileData);

        /// <summary>
        /// Holds the ciphertext after Encrypt or Read. None of the fields from _certificate onward
        /// are serialized.
        /// </summary>
        private      byte[]                                    _captureFileData;
        private      byte[]                                    _encyptedSymmetricKey;
        private      byte[]                                    _iV;
        private X509Certificate2 _certificate;
        /// <summary>
        /// Plaintext bytes: the input to Encrypt and the output of Decrypt.
        /// </summary>
        private byte[] _unencrtyptedCaptureFileDataBytes;
        private CaptureFileData _unencryptedCaptureFileData;
        /// <summary>
        /// When already set, Encrypt reuses this key with the current IV instead of generating a
        /// new pair.
        /// </summary>
        private byte[] _unencryptedSymmetricKey;

        // Randomize
        private static readonly RandomizeParameter RandomizeVersion               = new RandomizeParameter(RandomizeVersionKey,  CurrentVersionValue);
        public const string RandomizeCaptureFileDataKey = "EncryptedCaptureFileData.CaptureFileData";
        private static readonly RandomizeParameter RandomizeCaptureFileData = new RandomizeParameter(RandomizeCaptureFileDataKey, 1, 100);
        public const string RandomizeEncryptedSymmetricKey = "EncryptedCaptureFileData.EncryptedSymmetricKey";
        private static readonly RandomizeParameter RandomizeEncryptedSymmetric = new RandomizeParameter(RandomizeEncryptedSymmetricKey, 1, 100);
        public const string RandomizeIVKey = "EncryptedCaptureFileData.IV";
        private static readonly RandomizeParameter RandomizeIV = new RandomizeParameter(RandomizeIVKey, 1, 100);

        // Public

        public byte[]  CaptureFileData        { get => _captureFileData;        set => _captureFileData        = value;     }
        /// <summary>
        /// Read-only here; set it through SetSymmetricEncryptionData, Encrypt or Read.
        /// </summary>
        public byte[]  EncryptedSymmetricKey  { get => _encyptedSymmetricKey;    }
        public byte[]  IV                     { get => _iV;                     }
        public override byte CurrentVersion         { get => CurrentVersionValue;     }
        public X509Certificate2 Certificate { get => _certificate; set => _certificate = value; }
        public byte[] UnencryptedCaptureFileDataBytes { get => _unencrtyptedCaptureFileDataBytes; set => _unencrtyptedCaptureFileDataBytes = value; }
        public CaptureFileData UnencryptedCaptureFileData { get => _unencryptedCaptureFileData; set => _unencryptedCaptureFileData = value; }
        public byte[] UnencryptedSymmetricKey { get => _unencryptedSymmetricKey; set => _unencryptedSymmetricKey = value; }

        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Field order must match Write exactly: the ciphertext in the VarBinary4 form, then the
        /// key and the IV in the VarBinary2 form, then the end-of-record marker.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadVarBinary4(reader, ref _captureFileData, true);
            BinaryFileUtility.ReadVarBinary2(reader, ref _encyptedSymmetricKey, true);
            BinaryFileUtility.ReadVarBinary2(reader, ref _iV, true);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteVarBinary4(writer, _captureFileData);
            BinaryFileUtility.WriteVarBinary2(writer, _encyptedSymmetricKey);
            BinaryFileUtility.WriteVarBinary2(writer, _iV);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Fills only the serialized fields with random bytes, for Read/Write round trips. The
        /// result cannot be decrypted.
        /// </summary>
        public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
            _captureFileData        = RandomizeUtility.RandomBinary(parameters, RandomizeCaptureFileData);
            _encyptedSymmetricKey   = RandomizeUtility.RandomBinary(parameters, RandomizeEncryptedSymmetric);
            _iV                     = RandomizeUtility.RandomBinary(parameters, RandomizeIV);
        }

        /// <summary>
        /// Compares only serialized state, so two objects that differ only in certificate, key or
        /// plaintext compare equal.
        /// </summary>
        public bool Equals(EncryptedCaptureFileData other)
        {
            bool equal =
                (base.Equals(other))                                    &&
                (ObjectUtility.Equals(_captureFileData, other._captureFileData)) &&
                (ObjectUtility.Equals(_encyptedSymmetricKey, other._encyptedSymmetricKey)) &&
                (ObjectUtility.Equals(_iV, other._iV));

            return equal;
        }

        public void Clear()
        {
            _captureFileData = null;
            _encyptedSymmetricKey = null;
            _iV = null;
            _certificate = null;
            _unencrtyptedCaptureFileDataBytes = null;
            _unencryptedCaptureFileData = null;
            _unencryptedSymmetricKey = null;
        }

        public bool Encrypt(CaptureFileData file, byte[] publicKey = null)
        {
            _unencryptedCaptureFileData = file;
            // Keeps the source object and encrypts its byte form; Decrypt later rebuilds a
            // CaptureFileData from those same bytes.
            return Encrypt(_unencryptedCaptureFileData.ConvertToByteArray(), publicKey);
        }

        /// <summary>
        /// Returns false only when no public key is passed and no capture certificate is found. A
        /// certificate already set, through Certificate or an earlier call, is reused. Failures
        /// inside the crypto calls throw instead of returning false.
        /// </summary>
        public bool Encrypt(byte[] bytes, byte[] publicKey = null)
        {
            _unencrtyptedCaptureFileDataBytes = bytes;

            RSA provider;

            // Select the public key
            if (publicKey != null)
            {
                // Use the given certificate. This is generally used for testing when a certificate needs to be generated and passed along with the original byte array data.
                // Only the public certificate is needed to encrypt; a private key is required only
                // for Decrypt.
                _certificate = new X509Certificate2(publicKey);

                provider = _certificate.GetRSAPublicKey();

            } else
            {
                // Use the certificate installed in the system.
                if (_certificate == null)
                {
                    // GetEncryptionCertificate returns the capture certificate with the latest
                    // NotAfter.
                    _certificate = GetEncryptionCertificate();
                }
                if (_certificate == null)
                {
                    return false;
                }
                provider = _certificate.GetRSAPublicKey();
            }

            using (provider)
            {
                using (RijndaelManaged symCrypto = new RijndaelManaged())
                {
                    // The key and IV are generated together on first use. Later calls on the same
                    // object reuse both along with the wrapped key, so every payload encrypted by
                    // one object shares a single key.
                    if (_unencryptedSymmetricKey == null)
                    {
                        // Generate unencrypted symmetrical key (less expensive) -  then generate the encrypt symmetrical key (more expensive)
                        symCrypto.GenerateKey();
                        _unencryptedSymmetricKey = symCrypto.Key;
                        _iV = symCrypto.IV;
                        // Cleared so that the freshly generated key is wrapped below.
                        _encyptedSymmetricKey = null;
                    } else
                    {
                        // Use the given key and initialization vector to encrypt the data
                        symCrypto.Key = _unencryptedSymmetricKey;
                        symCrypto.IV = _iV;
                    }

                    // If a caller preset both the plain key and the wrapped key, the wrapped key
                    // is kept and RSA is not used.
                    if (_encyptedSymmetricKey == null)
                    {
                        // Decrypt must unwrap with the same OAEP-SHA1 padding.
                        _encyptedSymmetricKey = provider.Encrypt(_unencryptedSymmetricKey, RSAEncryptionPadding.OaepSHA1);
                    }

                    using (ICryptoTransform transformEncryptor = symCrypto.CreateEncryptor())
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStreamEncrypt = new CryptoStream(memoryStream, transformEncryptor, CryptoStreamMode.Write))
                            {
                                cryptoStreamEncrypt.Write(_unencrtyptedCaptureFileDataBytes, 0, _unencrtyptedCaptureFileDataBytes.Length);
                                // FlushFinalBlock writes the padded last block. With the default
                                // PKCS7 padding and 16-byte blocks, 100 plaintext bytes become 112
                                // bytes of ciphertext.
                                cryptoStreamEncrypt.FlushFinalBlock();
                                _captureFileData = memoryStream.ToArray();
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns without doing anything when any encrypted field is null. Otherwise it throws
        /// CryptographicException when no certificate can be tried or none succeeds. On success the
        /// plaintext bytes are set, and the parsed object too when isCaptureFileData is true.
        /// </summary>
        public void Decrypt(bool isCaptureFileData = true)
        {
            var certs = new System.Collections.Generic.List<X509Certificate2>();

            //Verify the encrypted data is present
            if (_encyptedSymmetricKey == null || _iV == null || _captureFileData == null)
            {
                return;
            }

            CryptographicException exception = null;

            // First check if the _symmetricKey property is set. If it is, then that would indicate the object already created the key. If not,
            // then it is necessary to find the private key from the certificate.
            if (_unencryptedSymmetricKey == null && _certificate == null)
            {
                certs = GetAllCaptureCertificates();
            }

            // If there are no CaptureCertificate then see if there is any specifically specified certificate.
            if (certs == null || certs.Count == 0)
            {
                // An explicitly set certificate serves only as the fallback. If the key or the
                // certificate was preset, the store is not read at all, so a preset key with no
                // certificate ends in the not-found exception.
                if (_certificate != null)
                {
                    certs = new System.Collections.Generic.List<X509Certificate2>() {_certificate};
                }
            }
            int count = certs?.Count ?? 0;
            if (count == 0)
            {
                throw new CryptographicException(CertificateNotFoundExceptionMessage);
            }
            // Use all of the certificates until decrypt succeeds.  This is necessary since the user might have changed the encrypt certificates.
            for (int index = 0; index < count; ++index)
            {
                // Only the last CryptographicException is kept for the final throw. Any other
                // exception type, such as one from CaptureFileData.Read, leaves the loop at once.
                RSA rsa = new RSACryptoServiceProvider();
                RijndaelManaged symCrypto = new RijndaelManaged();
                try
                {
                    _unencrtyptedCaptureFileDataBytes = null;
                    _unencryptedCaptureFileData = null;
                    // Overwritten on each attempt, so afterwards it names the last certificate
                    // tried.
                    _certificate = certs[index];

                    rsa = _certificate.GetRSAPrivateKey();
                    if (rsa == null)
                    {
                        throw new CryptographicException(CertificateNotFoundExceptionMessage);
                    }

                    // Decrypt the key
                    _unencryptedSymmetricKey = rsa.Decrypt(this._encyptedSymmetricKey, RSAEncryptionPadding.OaepSHA1);

                    // Decrypt the data
                    symCrypto.Key = _unencryptedSymmetricKey;
                    symCrypto.IV = _iV;

                    using (ICryptoTransform transformDecryptor = symCrypto.CreateDecryptor())
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStreamDecrypt = new CryptoStream(memoryStream, transformDecryptor, CryptoStreamMode.Write))
                            {
                                cryptoStreamDecrypt.Write(_captureFileData, 0, _captureFileData.Length);
                                cryptoStreamDecrypt.FlushFinalBlock();

                                // Decrypt only the bytes
                                _unencrtyptedCaptureFileDataBytes = memoryStream.ToArray();

                                // Decrypt and create a file data object from byte array
                                if (isCaptureFileData)
                                {
                                    // The decryptor has left the stream at its end; rewinding lets
                                    // the reader parse the same buffer from the start.
                                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                                    using (var reader = new System.IO.BinaryReader(memoryStream))
                                    {
                                        _unencryptedCaptureFileData = new CaptureFileData();
                                        _unencryptedCaptureFileData.Read(reader);
                                    }
                                }
                                // Stops at the first certificate that works; later certificates
                                // are not tried.
                                break;
                            }
                        }
                    }
                } catch (CryptographicException ex)
                {
                    _unencrtyptedCaptureFileDataBytes = null;
                    _unencryptedCaptureFileData = null;
                    exception = ex;
                } finally
                {
                    rsa?.Dispose();
                    symCrypto.Dispose();
                }
            }

            // Success is judged by the output the caller asked for: the parsed object, or only the
            // bytes.
            if ((isCaptureFileData) ? (_unencryptedCaptureFileData == null) : (_unencrtyptedCaptureFileDataBytes == null))
            {
                // If no attempt raised a CryptographicException, the generic not-found message is
                // used.
                throw exception ?? new CryptographicException(CertificateNotFoundExceptionMessage);
            }
        }

        public byte[] ExportPublicKey()
        {
            // X509ContentType.Cert exports only the public certificate, which can be passed back
            // to Encrypt as publicKey.
            return _certificate.Export(X509ContentType.Cert);
        }

        public void Dispose()
        {
            // Releases only the certificate; the key material in the byte-array fields stays as it
            // is.
            _certificate?.Dispose();
        }

        public void SetSymmetricEncryptionData(byte[] key, byte[] iv)
        {
            // Combined with UnencryptedSymmetricKey, this makes Encrypt skip both key generation
            // and RSA wrapping.
            _encyptedSymmetricKey = key;
            _iV = iv;
        }

        public static System.Collections.Generic.List<X509Certificate2> GetAllCaptureCertificates()
        {
            // Unix has no LocalMachine\My store and no friendly names: there the user's store is
            // read and the subject name is matched instead.
            bool isWindows = OperatingSystem.IsWindows();
            // On Windows the existing store is opened with the highest access allowed, including
            // archived certificates; elsewhere it is opened read-only.
            X509Store store = new X509Store(StoreName.My, isWindows ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            store.Open(isWindows ? OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly | OpenFlags.IncludeArchived : OpenFlags.ReadOnly);
            var allCerts = store.Certificates;

            System.Collections.Generic.List<X509Certificate2> certs = new System.Collections.Generic.List<X509Certificate2>();
            foreach (var cert in allCerts)
            {
                // A case-sensitive substring test, so "old capture" matches while "Capture" does
                // not.
                if ((isWindows ? cert.FriendlyName : cert.Subject).Contains(CertificateIdentifierString))
                {
                    certs.Add(cert);
                }
            }
            // Negating CompareTo sorts by NotAfter descending, so a certificate with a later
            // expiry comes before one with an earlier expiry.
            certs.Sort((x,y)=> - x.NotAfter.CompareTo(y.NotAfter));
            return certs;
        }

        public static X509Certificate2 GetEncryptionCertificate()
        {
            var certs = GetAllCaptureCertificates();
            // The list is never null here; an empty list yields null.
            return certs?.Count > 0 ? certs[0] : null;
        }

    }
}
