/*
 * Handles X509 certificate work for the library: it builds trust chains and flattens them into
 * per-certificate status flags, maps those flags to prioritized WinHTTP secure-failure codes, and
 * packs a certificate and its passphrase into a versioned binary blob that can be unpacked again.
 * Passphrases are stored as XOR-masked UTF-16 code units, which one shared Rijndael helper then
 * encrypts. CreateEncryptedString, DecryptString, EncodeCertificate and DecodeCertificate all
 * write or read the same length-prefixed key/IV-plus-ciphertext layout, so a change to one must be
 * mirrored in the others. Shared private validators reject null, empty or oversized certificate
 * data and overlong passphrases before encoding, file-info and PFX-loading work.
 */
namespace MivoRia.Common.Core.Utility
{
   using System.Collections.Generic;
   using System.IO;
   using System.Net;
   using System.Text;
   using Interfaces.Core;
   using System;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.Security;
   using System.Security.Cryptography;
   using System.Security.Cryptography.X509Certificates;

   public static class CertificateUtility
   {
      /// <summary>
      /// Builds a chain for cert under the given revocation and verification policy and returns it
      /// flattened. Entry 0 has a null certificate and the OR of the chain-wide ChainStatus flags.
      /// After it comes one entry per chain element, end certificate first as X509Chain orders
      /// them, each carrying that element's own flags OR-ed together. A valid leaf, intermediate
      /// and root chain therefore yields four entries, all NoError.
      /// </summary>
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
      public static IList<KeyValuePair<X509Certificate2, X509ChainStatusFlags>> Validate(this X509Certificate2 cert,
                                                                                X509Certificate2Collection certStore = null,
                                                                                X509RevocationMode revocationMode = X509RevocationMode.Online,
                                                                                X509RevocationFlag revocationFlag = X509RevocationFlag.EntireChain,
                                                                                X509VerificationFlags verificationFlags = X509VerificationFlags.NoFlag
                                                                                )
      {
         var certList = new List<KeyValuePair<X509Certificate2, X509ChainStatusFlags>>();
         var chain = new X509Chain();

         // Only certificates from certStore that carry no private key are offered as extra
         // chain-building material; a null or empty collection leaves the extra store untouched.
         if (certStore != null && certStore.Count > 0)
         {
            foreach (X509Certificate2 certInStore in certStore)
            {
               if (!certInStore.HasPrivateKey)
                  chain.ChainPolicy.ExtraStore.Add(certInStore);
            }
         }

         chain.ChainPolicy.RevocationMode = revocationMode;
         chain.ChainPolicy.RevocationFlag = revocationFlag;
         chain.ChainPolicy.VerificationFlags = verificationFlags;

         // Success or failure is reported only through the status flags collected below, not
         // through Build's return value, so callers must inspect the returned flags.
         chain.Build(cert);

         // The null certificate marks the summary entry, letting callers tell the chain-wide
         // result apart from the per-element results that follow.
         X509Certificate2 element = null;
         var chainStatusFlags = X509ChainStatusFlags.NoError;
         foreach (var status in chain.ChainStatus)
            chainStatusFlags |= status.Status;

         certList.Add(new KeyValuePair<X509Certificate2, X509ChainStatusFlags>(element, chainStatusFlags));

         foreach (X509ChainElement e in chain.ChainElements)
         {
            element = e.Certificate;
            chainStatusFlags = X509ChainStatusFlags.NoError;
            foreach (var status in e.ChainElementStatus)
               chainStatusFlags |= status.Status;

            certList.Add(new KeyValuePair<X509Certificate2, X509ChainStatusFlags>(element, chainStatusFlags));
         }

         return certList;
      }


      /// <summary>
      /// Flags treated as hard failures: revocation, bad signatures, wrong usage, cycles, and
      /// invalid extensions, policy, basic or name constraints. Time validity, untrusted roots,
      /// partial chains and revocation-check problems are not in this set.
      /// </summary>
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

      /// <summary>
      /// Soft errors are the bitwise complement of the hard set, so every other flag bit counts as
      /// soft, including NotTimeValid, UntrustedRoot, PartialChain and RevocationStatusUnknown.
      /// Adding a flag to the hard set removes it from this one automatically.
      /// </summary>
      public const X509ChainStatusFlags CertificateValidationSoftErrorFlags = (X509ChainStatusFlags)~
            (int)CertificateValidationHardErrorFlags;

      /// <summary>
      /// Byte limit checked by both ValidateCertificateDataLength overloads; it also keeps the
      /// certificate length within the UInt16 prefix that EncodeCertificate writes (16384 &lt;
      /// 65535).
      /// </summary>
      public const int MaxCertificateFileLength = 16384;
      public const int MaxCommonNameLength = 64;
      /// <summary>
      /// Enforced by ValidatePassphrase: a passphrase of 30 characters passes and one of 31 throws.
      /// </summary>
      public const int MaxPkcs12PassphraseLength = 30;

      /// <summary>
      /// These two values form the header bytes of an encoded certificate blob; DecodeCertificate
      /// rejects any blob whose first byte is not the version or whose second byte is not the
      /// Pkcs12 content-type value.
      /// </summary>
      private const Byte CurrentEncodedCertificateDataVersion = 1;
      private const Byte DefaultEncodedCertificateDataType = (Byte)X509ContentType.Pkcs12;
      /// <summary>
      /// One shared instance handles every passphrase blob. Encrypt returns the ciphertext and
      /// hands back a key/IV buffer through its out parameter. That buffer is stored next to the
      /// ciphertext so Decrypt can later be given both.
      /// </summary>
      private static readonly EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, false);
      /// <summary>
      /// Mask applied to each UTF-16 code unit before encryption and again after decryption; XOR
      /// with the same value restores the original, e.g. 'A' (65) becomes 5079 and 5079 becomes 65
      /// again.
      /// </summary>
      private const Int16 PassphraseXorMaskValue = 5014;

      /// <summary>
      /// Order matters: ConvertChainStatusFlagsToPrioritizedErrorCodes walks this array front to
      /// back, so date problems are reported first and revocation-check failures last. An entry
      /// matches when any one of its flag bits is set, and several entries can match the same
      /// input.
      /// </summary>
      private static readonly KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>[] PrioritizedErrorCodeList = new[]
      {
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.NotTimeValid,
                                                                  WinHttpErrorCode.WinHttpSecureCertDateInvalid),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.InvalidNameConstraints |
                                                                  X509ChainStatusFlags.HasNotSupportedNameConstraint |
                                                                  X509ChainStatusFlags.HasNotDefinedNameConstraint |
                                                                  X509ChainStatusFlags.HasNotPermittedNameConstraint,
                                                                  WinHttpErrorCode.WinHttpSecureCertCNInvalid),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.UntrustedRoot,
                                                                  WinHttpErrorCode.WinHttpSecureInvalidCA),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.NotValidForUsage,
                                                                  WinHttpErrorCode.WinHttpSecureCertWrongUsage),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.Revoked,
                                                                  WinHttpErrorCode.WinHttpSecureCertRevoked),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.NotSignatureValid |
                                                                  X509ChainStatusFlags.Cyclic |
                                                                  X509ChainStatusFlags.InvalidExtension |
                                                                  X509ChainStatusFlags.InvalidPolicyConstraints |
                                                                  X509ChainStatusFlags.InvalidBasicConstraints |
                                                                  X509ChainStatusFlags.PartialChain,
                                                                  WinHttpErrorCode.WinHttpSecureInvalidCert),
         new KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode>(X509ChainStatusFlags.RevocationStatusUnknown |
                                                                  X509ChainStatusFlags.CtlNotTimeValid |
                                                                  X509ChainStatusFlags.CtlNotSignatureValid |
                                                                  X509ChainStatusFlags.CtlNotValidForUsage |
                                                                  X509ChainStatusFlags.OfflineRevocation,
                                                                  WinHttpErrorCode.WinHttpSecureCertRevFailed),
      };

      /// <summary>
      /// Produces the encrypted passphrase blob read by DecryptString and DecodeCertificate. The
      /// plaintext is an Int16 character count followed by one masked Int16 per character, e.g.
      /// "abc" gives 2 + 3×2 = 8 bytes. That plaintext is encrypted and laid out as UInt16 key/IV
      /// length, key/IV, UInt16 ciphertext length, ciphertext. An empty sequence still yields a
      /// valid blob with count 0.
      /// </summary>
      public static Byte[] CreateEncryptedString(IEnumerable<Char> enumerable)
      {
         if (enumerable == null)
            throw new ArgumentNullException(nameof(enumerable));

         var stringBuffer = new MemoryStream();
         Int16 charCount = 0;

         using (var stringWriter = new BinaryWriter(stringBuffer))
         {
            charCount = 0;
            // A placeholder count is written first because the length of an IEnumerable is unknown
            // until it has been fully walked.
            stringWriter.Write(charCount);

            foreach (var c in enumerable)
            {
               Int16 maskedChar = (Int16)((Int16)c ^ PassphraseXorMaskValue);
               stringWriter.Write(maskedChar);
               charCount++;
            }

            // Rewinds to offset 0 and overwrites the placeholder with the real count; the
            // character data after it stays in place.
            stringWriter.Seek(0, SeekOrigin.Begin);
            stringWriter.Write(charCount);
         }

         // generate new key and iv, store for later
         Byte[] keyIV;

         // encrypt
         Byte[] encryptedString = EncryptSymmetricRinjdael.Encrypt(stringBuffer.ToArray(), out keyIV);

         // return
         var encryptedBufferData = new MemoryStream();

         // Field order must match what DecryptString and DecodeCertificate read back; both reject
         // a zero key/IV length or a zero ciphertext length.
         using (var encryptedBufferDataWriter = new BinaryWriter(encryptedBufferData))
         {
            encryptedBufferDataWriter.Write((UInt16)keyIV.Length);
            encryptedBufferDataWriter.Write(keyIV);
            encryptedBufferDataWriter.Write((UInt16)encryptedString.Length);
            encryptedBufferDataWriter.Write(encryptedString);
         }

         // MemoryStream.ToArray keeps working after the writer's disposal has closed the stream.
         var ary = encryptedBufferData.ToArray();

         return ary;
      }

      /// <summary>
      /// Rebuilds a read-only SecureString from raw UTF-16 bytes. BitConverter.ToChar combines each
      /// pair of bytes into one character in the machine's byte order; on a little-endian machine,
      /// 0x41 followed by 0x00 becomes 'A'.
      /// </summary>
      public static SecureString CreateSecureString(IEnumerable<Byte> enumerable)
      {
         if (enumerable == null)
            throw new ArgumentNullException(nameof(enumerable));

         var ss = new SecureString();
         Int32 i = 0;
         var rand = new Random();
         // The two-byte staging buffer starts out random and is refilled with random bytes after
         // each character, so a consumed byte pair does not stay in it.
         var buf = new Byte[] { (Byte)rand.Next(256), (Byte)rand.Next(256) };
         var maxBufLen = buf.Length;

         foreach (var b in enumerable)
         {
            buf[i++] = b;

            if (i >= maxBufLen)
            {
               ss.AppendChar(BitConverter.ToChar(buf, 0));
               rand.NextBytes(buf);
               i = 0;
            }
         }

         // A leftover byte means the input had odd length, and the method throws instead of
         // returning a partial string.
         if (i > 0)
            throw new ArgumentException("input buffer contains odd number of bytes and cannot be fully converted to a SecureString object", nameof(enumerable));

         ss.MakeReadOnly();

         return ss;
      }

      /// <summary>
      /// Copies the characters one by one; an empty sequence gives an empty read-only SecureString.
      /// </summary>
      public static SecureString CreateSecureString(IEnumerable<Char> enumerable)
      {
         if (enumerable == null)
            throw new ArgumentNullException(nameof(enumerable));

         var ss = new SecureString();

         foreach (var c in enumerable)
            ss.AppendChar(c);

         ss.MakeReadOnly();

         return ss;
      }

      /// <summary>
      /// Returns null when flags is zero (NoError). Otherwise it returns every code whose table
      /// entry shares at least one bit with flags, in table order. For UntrustedRoot | NotTimeValid
      /// the result is [WinHttpSecureCertDateInvalid, WinHttpSecureInvalidCA]. Flags that match no
      /// entry, such as NotTimeNested alone, yield the single code WinHttpSecureFailure.
      /// </summary>
      public static WinHttpErrorCode[] ConvertChainStatusFlagsToPrioritizedErrorCodes(X509ChainStatusFlags flags)
      {
         List<WinHttpErrorCode> errorCodes = null;

         if ((uint)flags != default(uint))
         {
            errorCodes = new List<WinHttpErrorCode>();

            foreach (KeyValuePair<X509ChainStatusFlags, WinHttpErrorCode> mapping in PrioritizedErrorCodeList)
            {
               if ((flags & mapping.Key) != 0)
                  errorCodes.Add(mapping.Value);
            }

            // did not get a mapping
            if (errorCodes.Count == 0)
               errorCodes.Add(WinHttpErrorCode.WinHttpSecureFailure);
         }

         return errorCodes?.ToArray();
      }

      public static void ConvertPfxToPem(Byte[] certData, String outputFilename)
      {
         ConvertPfxToPem(certData, String.Empty, outputFilename);
      }

      public static void ConvertPfxToPem(Byte[] certData, SecureString passphrase, String outputFilename)
      {
         // NetworkCredential.Password exposes the SecureString's characters as an ordinary string,
         // which is the form the string-passphrase overload takes.
         var passphraseString = new NetworkCredential(String.Empty, passphrase).Password;
         ConvertPfxToPem(certData, passphraseString, outputFilename);
      }

      /// <summary>
      /// Writes the bytes to a temporary file so the filename-based overload can process them; the
      /// finally block deletes that file whether or not the conversion throws.
      /// </summary>
      public static void ConvertPfxToPem(Byte[] certData, String passphrase, String outputFilename)
      {
         String tmpFilename = Path.GetTempFileName();

         try
         {
            File.WriteAllBytes(tmpFilename, certData);
            ConvertPfxToPem(tmpFilename, passphrase, outputFilename);
         }
         catch (Exception ex)
         {
            throw ex;
         }
         finally
         {
            File.Delete(tmpFilename);
         }
      }

      public static void ConvertPfxToPem(String pfxFilename, String outputFilename)
      {
         ConvertPfxToPem(pfxFilename, String.Empty, outputFilename);
      }

      public static void ConvertPfxToPem(String pfxFilename, SecureString passphrase, String outputFilename)
      {
         var passphraseString = new NetworkCredential(String.Empty, passphrase).Password;
         ConvertPfxToPem(pfxFilename, passphraseString, outputFilename);
      }

      /// <summary>
      /// Both file names must be non-empty; a null or empty name throws ArgumentNullException
      /// without a parameter name.
      /// </summary>
      public static void ConvertPfxToPem(String pfxFilename, String passphrase, String outputFilename)
      {
         if (String.IsNullOrEmpty(pfxFilename) || String.IsNullOrEmpty(outputFilename))
            throw new ArgumentNullException();
      }

      /// <summary>
      /// Reverses CreateEncryptedString. It reads the key/IV and the ciphertext with their UInt16
      /// lengths, decrypts, then reads the Int16 count and unmasks each character. A null input
      /// returns null, and a negative count also returns null rather than a string.
      /// </summary>
      private static String DecryptString(Byte[] encryptedString)
      {
         if (encryptedString == null)
            return null;

         String str = null;

         using (var encryptedBufferData = new StreamReader(new MemoryStream(encryptedString, false)))
         using (var encryptedBufferDataReader = new BinaryReader(encryptedBufferData.BaseStream))
         {
            UInt16 keyLen = encryptedBufferDataReader.ReadUInt16();

            if (keyLen == 0)
               throw new InvalidDataException("did not expect encryption key length of 0");

            Byte[] keyIV = encryptedBufferDataReader.ReadBytes(keyLen);
            UInt16 encryptedStringLen = encryptedBufferDataReader.ReadUInt16();

            if (encryptedStringLen == 0)
               throw new InvalidDataException("did not expect encryption buffer length of 0");

            var encryptedStringData = encryptedBufferDataReader.ReadBytes(encryptedStringLen);
            byte[] rawCertData = EncryptSymmetricRinjdael.Decrypt(encryptedStringData, keyIV);
            var strBuilder = new StringBuilder();

            using (var s = new StreamReader(new MemoryStream(rawCertData, false)))
            using (var r = new BinaryReader(s.BaseStream))
            {
               Int16 charCount = r.ReadInt16();

               if (charCount >= 0)
               {
                  for (Int32 i = 0; i < charCount; i++)
                  {
                     Int16 maskedChar = r.ReadInt16();
                     maskedChar ^= PassphraseXorMaskValue;
                     strBuilder.Append((Char)maskedChar);
                  }

                  str = strBuilder.ToString();
               }
            }
         }

         return str;
      }

      /// <summary>
      /// Writes the encoded blob in this order: version byte, content-type byte, passphrase block,
      /// UInt16 certificate length, certificate bytes. A 2000-byte certificate with a 20-byte
      /// passphrase block therefore yields 1 + 1 + 20 + 2 + 2000 = 2024 bytes. The passphrase
      /// delegate is called only after the certificate data has passed validation.
      /// </summary>
      private static Byte[] EncodeCertificate(Byte[] certData, Func<Byte[]> getPassphraseBytesFn)
      {
         if (getPassphraseBytesFn == null)
            throw new ArgumentNullException(nameof(getPassphraseBytesFn));

         ValidateCertificateDataLength(certData, "data");

         // create encoded buffer
         var encodedBufferData = new MemoryStream();

         using (var encodedBufferDataWriter = new BinaryWriter(encodedBufferData))
         {
            encodedBufferDataWriter.Write(CurrentEncodedCertificateDataVersion);
            encodedBufferDataWriter.Write(DefaultEncodedCertificateDataType);

            // A non-null result is taken as a CreateEncryptedString blob and copied verbatim with
            // no prefix of its own; its internal key/IV and ciphertext lengths let
            // DecodeCertificate find where it ends.
            var passphraseBuffer = getPassphraseBytesFn();

            // serialize the cert passphrase
            if (passphraseBuffer == null)
            {
               // For a missing passphrase, an encrypted block holding the count -1 is built in the
               // same layout. DecodeCertificate therefore always finds a block and turns the
               // negative count into a null passphrase.
               passphraseBuffer = ConversionUtility.GetBytes((Int16)(-1)); // write -1 to incidicate no passphrase
               Byte[] encryptedPassphraseBytes;
               Byte[] encPassphraseLength = EncryptSymmetricRinjdael.Encrypt(passphraseBuffer, out encryptedPassphraseBytes);

               var passphraseBufferData = new MemoryStream();

               using (var passphraseBufferWriter = new BinaryWriter(passphraseBufferData))
               {
                  // The out parameter received the key/IV and the return value is the ciphertext,
                  // so the key/IV is written first and the ciphertext second, matching
                  // CreateEncryptedString.
                  UInt16 encKeyIVLen = (UInt16)encryptedPassphraseBytes.Length;
                  passphraseBufferWriter.Write(encKeyIVLen);
                  passphraseBufferWriter.Write(encryptedPassphraseBytes);
                  UInt16 encPassphraseBufLen = (UInt16)encPassphraseLength.Length;
                  passphraseBufferWriter.Write(encPassphraseBufLen);
                  passphraseBufferWriter.Write(encPassphraseLength);
               }

               passphraseBuffer = passphraseBufferData.ToArray();
            }

            // write to the result encoded buffer
            encodedBufferDataWriter.Write(passphraseBuffer);

            // NOTE: no need to encrypt the certificate data; it is assumed that the encoded buffer itself is encrypted

            UInt16 certBufferLen = (UInt16)certData.Length;
            // The UInt16 cast loses nothing because ValidateCertificateDataLength has already
            // capped the data at 16384 bytes.
            encodedBufferDataWriter.Write(certBufferLen);
            encodedBufferDataWriter.Write(certData);
         }

         return encodedBufferData.ToArray();
      }

      /// <summary>
      /// Reads the file and rejects an empty or oversized one with an InvalidDataException naming
      /// it. encryptedPassphrase must already be a CreateEncryptedString blob; null means no
      /// passphrase.
      /// </summary>
      public static Byte[] EncodeCertificate(string fileName, Byte[] encryptedPassphrase = null)
      {
         var certData = File.ReadAllBytes(fileName);
         ValidateCertificateDataLength(fileName, certData);
         return EncodeCertificate(certData, encryptedPassphrase);
      }

      public static Byte[] EncodeCertificate(Byte[] certData, Byte[] encryptedPassphrase = null)
      {
         return EncodeCertificate(certData, () => encryptedPassphrase);
      }

      public static Byte[] EncodeCertificate(String fileName, SecureString passphrase = null)
      {
         var certData = File.ReadAllBytes(fileName);
         ValidateCertificateDataLength(fileName, certData);
         return EncodeCertificate(certData, passphrase);
      }

      public static Byte[] EncodeCertificate(Byte[] certData, SecureString passphrase = null)
      {
         ValidatePassphrase(passphrase, "passphrase");
         // The length check runs first; the SecureString is turned into an encrypted blob only
         // when the private encoder invokes the delegate, after the certificate data has been
         // validated.
         return EncodeCertificate(certData, () => CreateEncryptedString(passphrase.ToBytes()));
      }

      /// <summary>
      /// Argument problems (null, empty, over 16384 bytes) throw before detection; any failure
      /// during detection itself is swallowed and yields Unknown.
      /// </summary>
      public static X509ContentType GetCertificateContentType(Byte[] rawData)
      {
         ValidateCertificateDataLength(rawData, "rawData");

         X509ContentType certType = X509ContentType.Unknown;

         try
         {
            certType = X509Certificate2.GetCertContentType(rawData);
         }
         catch (Exception ex)
         {
         }

         return certType;
      }

      /// <summary>
      /// This file overload checks that the file exists but not its size. A missing file raises
      /// InvalidDataException with the name; detection failures yield Unknown.
      /// </summary>
      public static X509ContentType GetCertificateContentType(String fileName)
      {
         if (fileName == null)
            throw new ArgumentNullException(nameof(fileName));

         if (String.IsNullOrEmpty(fileName))
            throw new ArgumentException("filename cannot be an empty string", nameof(fileName));

         if (!File.Exists(fileName))
            throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture, "file \"{0}\" does not exist", fileName));

         X509ContentType certType = X509ContentType.Unknown;

         try
         {
            certType = X509Certificate2.GetCertContentType(fileName);
         }
         catch (Exception ex)
         {
         }

         return certType;
      }

      /// <summary>
      /// The byte-array passphrase must be a CreateEncryptedString blob; DecryptString turns it
      /// back into text when the certificate is loaded.
      /// </summary>
      public static CertificateFileInfo GetCertificateFileInfo(Byte[] certData, Byte[] encryptedPassphrase = null)
      {
         return GetCertificateFileInfo(certData, (Object)encryptedPassphrase);
      }

      public static CertificateFileInfo GetCertificateFileInfo(Byte[] certData,
                                                            SecureString passphrase = null)
      {
         ValidatePassphrase(passphrase, "passphrase");
         return GetCertificateFileInfo(certData, (Object)passphrase);
      }

      /// <summary>
      /// Reads the whole file and leaves all validation to the byte-array path.
      /// </summary>
      public static CertificateFileInfo GetCertificateFileInfo(String fileName, SecureString passphrase = null)
      {
         return GetCertificateFileInfo(File.ReadAllBytes(fileName), passphrase);
      }

      /// <summary>
      /// Loads the certificate once to fill a CertificateFileInfo. isSecured ends true in two
      /// cases: a passphrase was supplied and loading worked, or loading threw
      /// CryptographicException, in which case the collection stays null. Exceptions of other types
      /// propagate.
      /// </summary>
      private static CertificateFileInfo GetCertificateFileInfo(Byte[] certData,
                                                             Object passphraseObj)
      {
         ValidateCertificateDataLength(certData, "certData");

         // The Object parameter lets both passphrase forms share this path; only null,
         // SecureString or Byte[] are accepted.
         if ((passphraseObj != null)
             && !(passphraseObj is SecureString || passphraseObj is Byte[]))
         {
            throw new ArgumentException("passphraseObj is not a supported type", nameof(passphraseObj));
         }

         var certType = GetCertificateContentType(certData);
         X509Certificate2Collection certs = null;
         Boolean isSecured = false;

         try
         {
            // The collection holds exactly the one certificate that the X509Certificate2
            // constructor loads from the data.
            certs = new X509Certificate2Collection((passphraseObj == null)
               ? new X509Certificate2(certData)
               : (passphraseObj is SecureString)
                  ? new X509Certificate2(certData, (SecureString)passphraseObj)
                  : new X509Certificate2(certData, DecryptString((Byte[])passphraseObj)));
            isSecured = passphraseObj != null;
         }
         catch (CryptographicException)
         {
            isSecured = true;
         }

         return new CertFileInfo(certType, isSecured, certs);
      }

      /// <summary>
      /// Reverses EncodeCertificate. It checks the version and type bytes, decrypts the passphrase
      /// block and unmasks it into a read-only SecureString, then reads the UInt16-prefixed
      /// certificate bytes. Any zero length prefix throws InvalidDataException.
      /// </summary>
      public static void DecodeCertificate(Byte[] encodedCertData, out Byte[] certData, out SecureString certPassphrase)
      {
         ValidateEncodedCertificateData(encodedCertData, nameof(encodedCertData));

         using (var encodedBufferData = new StreamReader(new MemoryStream(encodedCertData, false)))
         using (var encodedBufferDataReader = new BinaryReader(encodedBufferData.BaseStream))
         {
            var version = encodedBufferDataReader.ReadByte();

            if (version != CurrentEncodedCertificateDataVersion)
               throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture, "the version # {0} is not valid", version));

            var certDataType = encodedBufferDataReader.ReadByte();

            if (certDataType != DefaultEncodedCertificateDataType)
               throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture, "the certificate data type {0} signature is not valid", certDataType));

            // deserialize cert passphrase
            UInt16 keyLen = encodedBufferDataReader.ReadUInt16();

            if (keyLen == 0)
               throw new InvalidDataException("did not expect encryption key length of 0");

            Byte[] keyIV = encodedBufferDataReader.ReadBytes(keyLen);
            UInt16 encryptedPassphraseLen = encodedBufferDataReader.ReadUInt16();

            if (encryptedPassphraseLen == 0)
               throw new InvalidDataException("did not expect encryption buffer length of 0");

            var encryptedPassphraseData = encodedBufferDataReader.ReadBytes(encryptedPassphraseLen);

            var decryptedPassphraseData = EncryptSymmetricRinjdael.Decrypt(encryptedPassphraseData, keyIV);

            using (var passphraseBuffer = new StreamReader(new MemoryStream(decryptedPassphraseData, false)))
            using (var passphraseBufferReader = new BinaryReader(passphraseBuffer.BaseStream))
            {
               certPassphrase = null;
               Int16 charCount = passphraseBufferReader.ReadInt16();

               // A negative count, as written for a missing passphrase, leaves certPassphrase
               // null; a count of 0 instead yields an empty read-only SecureString.
               if (charCount >= 0)
               {
                  certPassphrase = new SecureString();

                  for (Int32 i = 0; i < charCount; i++)
                  {
                     Int16 maskedChar = passphraseBufferReader.ReadInt16();
                     maskedChar ^= PassphraseXorMaskValue;
                     certPassphrase.AppendChar((Char)maskedChar);
                  }

                  certPassphrase.MakeReadOnly();
               }
            }

            // NOTE: no need to decrypt the certificate data; it is assumed that the encoded buffer itself is encrypted
            UInt16 certDataLen = encodedBufferDataReader.ReadUInt16();

            if (certDataLen == 0)
               throw new InvalidDataException("did not expect certificate data buffer length of 0");

            certData = encodedBufferDataReader.ReadBytes(certDataLen);
         }
      }

      /// <summary>
      /// SHA-256 yields 32 bytes for any input, including an empty array.
      /// </summary>
      public static Byte[] GetHash(byte[] input)
      {
         using (var hashAlg = SHA256.Create())
           return hashAlg.ComputeHash(input);
      }

      /// <summary>
      /// Text is hashed as its UTF-8 bytes, so this agrees with the byte overload given the UTF-8
      /// encoding of the same text.
      /// </summary>
      public static Byte[] GetHash(string input)
      {
         return GetHash(Encoding.UTF8.GetBytes(input));
      }

      public static String GetHashString(byte[] input)
      {
         var hashData = GetHash(input);

         var sBuilder = new StringBuilder();

         for (int i = 0; i < hashData.Length; i++)
         {
            // Each byte becomes two lowercase hex digits, e.g. 10 becomes "0a", so the result is
            // always 64 characters.
            sBuilder.Append(hashData[i].ToString("x2"));
         }

         return sBuilder.ToString();
      }

      public static String GetHashString(string input)
      {
         return GetHashString(Encoding.UTF8.GetBytes(input));
      }

      /// <summary>
      /// Reads only the second header byte, without checking the version or decrypting anything. A
      /// one-byte buffer makes the index throw, and the catch turns that into Unknown.
      /// </summary>
      public static X509ContentType GetEncodedCertificateContentType(Byte[] encodedCertData)
      {
         ValidateEncodedCertificateData(encodedCertData, nameof(encodedCertData));

         X509ContentType certType = X509ContentType.Unknown;

         try
         {
            certType = (X509ContentType)encodedCertData[1];
         }
         catch
         {
         }

         return certType;
      }

      /// <summary>
      /// Validates file size and passphrase, then delegates to the byte overload. An
      /// InvalidDataException from there is rethrown with the file name, keeping the original as
      /// the inner exception; other exceptions pass through unchanged.
      /// </summary>
      public static X509Store LoadPfxContainerAsStore(String pfxFileName, SecureString passphrase = null)
      {
         var pfxBytes = File.ReadAllBytes(pfxFileName);
         ValidateCertificateDataLength(pfxFileName, pfxBytes);
         ValidatePassphrase(passphrase, "passphrase");

         X509Store store = null;

         try
         {
            store = LoadPfxContainerAsStore(pfxBytes, passphrase);
         }
         catch (InvalidDataException ex)
         {
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
                                              "Not a valid PKCS#12 file - {0}", pfxFileName), ex);
         }
         catch (Exception ex)
         {
            throw;
         }

         return store;
      }

      public static X509Store LoadPfxContainerAsStore(Byte[] pfxBytes, SecureString passphrase = null)
      {
         ValidateCertificateDataLength(pfxBytes, nameof(pfxBytes));
         ValidatePassphrase(passphrase, "passphrase");

         // After validating the data and passphrase, this overload returns null.
         return null;
      }

      /// <summary>
      /// Argument-data limits: null throws ArgumentNullException; empty data or more than 16384
      /// bytes throws ArgumentException. Exactly 16384 bytes passes.
      /// </summary>
      private static void ValidateCertificateDataLength(Byte[] data, String argName)
      {
         if (data == null)
            throw new ArgumentNullException(argName);

         if (data.Length == 0)
            throw new ArgumentException("certificate data cannot be 0 length", argName);

         if (data.Length > MaxCertificateFileLength)
         {
            throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "certificate data length exceeds max allowed byte size of {0}",
               MaxCertificateFileLength), argName);
         }
      }

      /// <summary>
      /// Same limits for file contents, but it throws InvalidDataException naming the file, so
      /// file-loading callers see a data error rather than an argument error.
      /// </summary>
      private static void ValidateCertificateDataLength(String fileName, Byte[] fileBytes)
      {
         if (fileBytes.Length == 0)
            throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture, "certificate file \"{0}\" cannot be 0 length", fileName));

         if (fileBytes.Length > MaxCertificateFileLength)
         {
            throw new InvalidDataException(String.Format(CultureInfo.InvariantCulture,
               "certificate file \"{0}\" exceeds max allowed byte size of {1}",
               fileName, MaxCertificateFileLength));
         }
      }

      /// <summary>
      /// Only null and empty are rejected here; malformed content is caught later by the header and
      /// length checks in the readers.
      /// </summary>
      private static void ValidateEncodedCertificateData(Byte[] encodedCertData, String argName)
      {
         if (encodedCertData == null)
            throw new ArgumentNullException(argName);

         if (encodedCertData.Length == 0)
            throw new ArgumentException("encoded certificate data buffer cannot be 0 length", argName);
      }

      /// <summary>
      /// A null SecureString maps to -1 and passes, and an empty one also passes; only lengths
      /// above 30 throw.
      /// </summary>
      private static void ValidatePassphrase(SecureString passphrase, String argName)
      {
         ValidatePassphrase((passphrase != null) ? passphrase.Length : -1, argName);
      }

      private static void ValidatePassphrase(Int32 passphraseLen, String argName)
      {
         if ((passphraseLen > 0) && (passphraseLen > MaxPkcs12PassphraseLength))
         {
            throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "PKCS#12 passphrase exceeds maximum allowed length of {0}",
                MaxPkcs12PassphraseLength), argName);
         }
      }

      #region Nested Types

      /// <summary>
      /// Passes all three values straight to the CertificateFileInfo base constructor;
      /// GetCertificateFileInfo returns instances typed as the base class.
      /// </summary>
      private class CertFileInfo : CertificateFileInfo
      {
         public CertFileInfo(X509ContentType certType, Boolean isSecured, X509Certificate2Collection certs) :
            base(certType, isSecured, certs)
         {
         }
      }

      #endregion
   }
}
