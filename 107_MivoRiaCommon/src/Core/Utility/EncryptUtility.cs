/*
 * Wraps .NET hashing, symmetric encryption and RSA behind one class whose behaviour is set by a
 * single Choice value. SetEncryptionChoice and SetKeySize build the algorithm object for that
 * choice. The public Encrypt and Decrypt methods take a lock and dispatch on IsHash, IsSymmetric
 * or IsAsymmetric to private helpers that use that object. Symmetric keys travel as the raw key
 * bytes followed by the IV. RSA keys travel as UTF-8 bytes of Base64 text wrapping the key XML.
 * When OutputKeyFiles is set, each new key is also written to the files named by KeyFilePrivate
 * and KeyFilePublic, and the decrypt and existing-key paths read those files when no key is passed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MivoRia.Common.Core.Utility {
    /// <summary>
    /// One instance holds mutable algorithm state: the current algorithm object, its key and IV,
    /// and the key file names. Calls that change or use that state synchronise on _lockObject.
    /// </summary>
    public class EncryptUtility : IDisposable {
        public const string EncryptionHashMD5 = "md5";
        public const string EncryptionHashRIPEMD160 = "ripemd160";
        public const string EncryptionHashSHA1 = "sha1";
        public const string EncryptionHashSHA256 = "sha256";
        public const string EncryptionHashSHA384 = "sha384";
        public const string EncryptionHashSHA512 = "sha512";
        public const string EncryptionSymmetricDES = "des";
        public const string EncryptionSymmetricRC2 = "rc2";
        public const string EncryptionSymmetricRijndael = "rijndael";
        public const string EncryptionSymmetricTripleDES = "tripledes";
        public const string EncryptionAsymmetricRSA = "rsa";

        public const string DefaultKeyFileSymmetricDES = "sym_des.key";
        public const string DefaultKeyFileSymmetricRC2 = "sym_rc2.key";
        public const string DefaultKeyFileSymmetricRijndael = "sym_rijndael.key";
        public const string DefaultKeyFileSymmetricTripleDES = "sym_tripledes.key";
        public const string DefaultKeyFilePublicAsymmetricRSA = "asym_rsa_public.key";
        public const string DefaultKeyFilePrivateAsymmetricRSA = "asym_rsa_private.key";

        private const string KeyFileExtension = ".key";
        private const string SymmetricPrefix = "sym_";
        private const string AsymmetricPrefix = "asym_";

        /// <summary>
        /// Names in the same order as the Choice enum, so (int)choice indexes the matching name.
        /// </summary>
        private static readonly string[] EncryptionChoices;
        /// <summary>
        /// Maps each lower-case name back to its Choice for the EncryptionChoiceString setter.
        /// Lookups are case-sensitive, so "SHA256" is rejected.
        /// </summary>
        private static readonly Dictionary<string, Choice> HashEncryptionChoices;

        private AsymmetricAlgorithm _algAsymmetric;
        private bool _isDisposed;
        /// <summary>
        /// When not null, the hash choices build HMAC variants keyed with these bytes instead of
        /// plain hashes.
        /// </summary>
        private byte[] _keyHmac;

        /// <summary>
        /// When true, every Encrypt call that generates a key overwrites the key files with it.
        /// </summary>
        private bool _outputKeyFiles = true;

        private HashAlgorithm _algHash;
        private Choice _choice = Choice.SymmetricRijndael;
        private string _keyFilePrivate;
        private string _keyFilePublic;
        /// <summary>
        /// Requested size in bits. SetKeySize replaces it with the size actually in effect for the
        /// current choice.
        /// </summary>
        private int _keySize = 256;
        /// <summary>
        /// Guards the algorithm objects and their Key and IV, which the encrypt and decrypt helpers
        /// overwrite on each call.
        /// </summary>
        private object _lockObject = new object();
        private string _choiceString = EncryptionChoices[7];
        private SymmetricAlgorithm _algSymmetric;

        static EncryptUtility() {
            // The order here must match the Choice enum, because SetEncryptionChoice indexes this
            // array by the enum value.
            EncryptionChoices = new string[] {
                EncryptionHashMD5, EncryptionHashRIPEMD160, EncryptionHashSHA1, EncryptionHashSHA256,
                EncryptionHashSHA384, EncryptionHashSHA512, EncryptionSymmetricDES, EncryptionSymmetricRC2,
                EncryptionSymmetricRijndael, EncryptionSymmetricTripleDES, EncryptionAsymmetricRSA
            };

            // The capacity is only a sizing hint. Eleven entries are added.
            HashEncryptionChoices = new Dictionary<string, Choice>(2 * EncryptionChoices.Length);
            HashEncryptionChoices.Add(EncryptionAsymmetricRSA, Choice.AsymmetricRSA);
            HashEncryptionChoices.Add(EncryptionHashMD5, Choice.HashMD5);
            HashEncryptionChoices.Add(EncryptionHashRIPEMD160, Choice.HashRIPEMD160);
            HashEncryptionChoices.Add(EncryptionHashSHA1, Choice.HashSHA1);
            HashEncryptionChoices.Add(EncryptionHashSHA256, Choice.HashSHA256);
            HashEncryptionChoices.Add(EncryptionHashSHA384, Choice.HashSHA384);
            HashEncryptionChoices.Add(EncryptionHashSHA512, Choice.HashSHA512);
            HashEncryptionChoices.Add(EncryptionSymmetricDES, Choice.SymmetricDES);
            HashEncryptionChoices.Add(EncryptionSymmetricRC2, Choice.SymmetricRC2);
            HashEncryptionChoices.Add(EncryptionSymmetricRijndael, Choice.SymmetricRijndael);
            HashEncryptionChoices.Add(EncryptionSymmetricTripleDES, Choice.SymmetricTripleDES);
        }

        public EncryptUtility()
            : this(Choice.SymmetricRijndael, 0, true) { }

        public EncryptUtility(Choice choice)
            : this(choice, 0, true) { }

        public EncryptUtility(Choice choice, bool outputKeyFiles)
            : this(choice, 0, outputKeyFiles) { }

        public EncryptUtility(Choice choice, int keySize)
            : this(choice, keySize, true) { }

        /// <summary>
        /// Every other constructor funnels here. A keySize of 0 keeps the default size for the
        /// chosen algorithm.
        /// </summary>
        public EncryptUtility(Choice choice, int keySize, bool outputKeyFiles) {
            _outputKeyFiles = outputKeyFiles;
            // This first pass uses the field's current _keySize of 256. For RSA, 256 is out of
            // range, so the provider starts at 2048 bits.
            SetEncryptionChoice(choice);

            // A second pass with the caller's size rebuilds the algorithm object when a positive
            // size is given.
            if (keySize > 0)
                SetKeySize(keySize);
        }

        /// <summary>
        /// The finalizer passes false, so no references are cleared during finalization.
        /// </summary>
        ~EncryptUtility() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a copy, so callers cannot reorder the static array that SetEncryptionChoice
        /// indexes into.
        /// </summary>
        public static string[] GetEncryptChoices() {
            var result = new string[EncryptionChoices.Length];
            Array.Copy(EncryptionChoices, result, result.Length);
            return result;
        }

        #region Encrypt

        public byte[] Encrypt(byte[] input) {
            byte[] keyPrivate = null;
            byte[] keyPublic = null;

            return Encrypt(input, out keyPrivate, out keyPublic);
        }

        public byte[] Encrypt(byte[] input, out byte[] keyPrivate) {
            byte[] keyPublic = null;

            return Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Always creates new key material for the symmetric and RSA choices. The hash choice
        /// leaves both out keys null. The symmetric choice fills only keyPrivate, as key bytes then
        /// IV.
        /// </summary>
        public byte[] Encrypt(byte[] input, out byte[] keyPrivate, out byte[] keyPublic) {
            byte[] result = null;
            keyPrivate = null;
            keyPublic = null;

            lock (_lockObject) {
                if (IsHash)
                    result = EncryptHash(input);
                else if (IsSymmetric)
                    result = EncryptSymmetric(input, out keyPrivate);
                else
                    result = EncryptAsymmetric(input, out keyPrivate, out keyPublic);
            }

            return result;
        }

        public byte[] Encrypt(string input) {
            byte[] keyPrivate = null;
            byte[] keyPublic = null;

            return Encrypt(input, out keyPrivate, out keyPublic);
        }

        public byte[] Encrypt(string input, out byte[] keyPrivate) {
            byte[] keyPublic = null;

            return Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Text is encoded as UTF-8 before encrypting. DecryptString and DecryptFileString decode
        /// with UTF-8 to match.
        /// </summary>
        public byte[] Encrypt(string input, out byte[] keyPrivate, out byte[] keyPublic) {
            return Encrypt(Encoding.UTF8.GetBytes(input), out keyPrivate, out keyPublic);
        }

        public byte[] EncryptFile(string inputFile) {
            return Encrypt(File.ReadAllBytes(inputFile));
        }

        /// <summary>
        /// Encrypts with a caller-supplied key laid out as key bytes followed by IV. It does not
        /// check the current choice, so it relies on a symmetric choice having set _algSymmetric.
        /// </summary>
        public byte[] Encrypt(byte[] input, byte[] key) {
            byte[] result = null;

            using (var memStream = new MemoryStream(input.Length * 2)) {
                // The key length comes from the algorithm's KeySize and the rest is the IV. For
                // example, a 256-bit Rijndael key of 48 bytes splits into a 32-byte key and a
                // 16-byte IV.
                var lenIv = key.Length - _algSymmetric.KeySize / 8;
                var iv = new byte[lenIv];
                var realKey = new byte[key.Length - lenIv];
                Array.Copy(key, 0, realKey, 0, realKey.Length);
                Array.Copy(key, realKey.Length, iv, 0, iv.Length);

                // The IV is assigned before the key. Both stay on the shared algorithm and are
                // used by later calls.
                _algSymmetric.IV = iv;
                _algSymmetric.Key = realKey;

                using (var cryptStream = new CryptoStream(memStream, _algSymmetric.CreateEncryptor(), CryptoStreamMode.Write)) {
                    cryptStream.Write(input, 0, input.Length);
                    cryptStream.FlushFinalBlock();
                    result = memStream.ToArray();

                    memStream.Close();
                    cryptStream.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Reuses a key instead of generating one. A null key makes the helpers read the key file.
        /// With doNotRaiseExceptions left true, any failure, including a null input, returns null
        /// instead of throwing.
        /// </summary>
        public byte[] EncryptWithExistingKey(byte[] input, byte[] key = null, bool doNotRaiseExceptions = true) {
            byte[] result = null;

            try {
                if (input == null)
                    throw new ArgumentNullException("input");

                lock (_lockObject) {
                    if (IsHash)
                        result = EncryptHash(input);
                    else if (IsSymmetric)
                        result = EncryptSymmetricWithExistingKey(input, key);
                    else
                        result = EncryptAsymmetricWithExistingKey(input, key);
                }
            }
            catch (Exception) {
                // "throw;" rethrows the original exception with its stack trace kept.
                if (doNotRaiseExceptions)
                    result = null;
                else
                    throw;
            }

            return result;
        }

        public byte[] EncryptWithExistingKey(string input, byte[] key = null, bool doNotRaiseExceptions = true) {
            return EncryptWithExistingKey(Encoding.UTF8.GetBytes(input), key, doNotRaiseExceptions);
        }

        #endregion

        #region Decrypt

        public byte[] Decrypt(byte[] input) {
            return Decrypt(input, null);
        }

        /// <summary>
        /// A null keyPrivate makes the helpers read the key from KeyFilePrivate.
        /// </summary>
        public byte[] Decrypt(byte[] input, byte[] keyPrivate) {
            byte[] result = null;

            lock (_lockObject) {
                // Hashes are one-way, so any hash choice fails here before any key is read.
                if (IsHash)
                    throw new EncryptUtilityException(
                        string.Format(CultureInfo.InvariantCulture, "Hash algorithms like '{0}' cannot do " + "decryption!", _choiceString));

                if (IsSymmetric)
                    result = DecryptSymmetric(input, keyPrivate);
                else
                    result = DecryptAsymmetric(input, keyPrivate);
            }

            return result;
        }

        public byte[] DecryptFile(string inputFile) {
            return DecryptFile(inputFile, null);
        }

        public byte[] DecryptFile(string inputFile, byte[] keyPrivate) {
            return Decrypt(File.ReadAllBytes(inputFile), keyPrivate);
        }

        public string DecryptFileString(string inputFile) {
            return DecryptFileString(inputFile, null);
        }

        public string DecryptFileString(string inputFile, byte[] keyPrivate) {
            return Encoding.UTF8.GetString(DecryptFile(inputFile, keyPrivate));
        }

        public string DecryptString(byte[] input) {
            return DecryptString(input, null);
        }

        public string DecryptString(byte[] input, byte[] keyPrivate) {
            return Encoding.UTF8.GetString(Decrypt(input, keyPrivate));
        }

        #endregion

        public EncryptUtility.Choice EncryptionChoice {
            get { return _choice; }
            set { SetEncryptionChoice(value); }
        }

        /// <summary>
        /// Accepts only the exact names in HashEncryptionChoices. Setting it runs the same rebuild
        /// as the EncryptionChoice setter.
        /// </summary>
        public string EncryptionChoiceString {
            get { return _choiceString; }
            set {
                if (value == null)
                    throw new ArgumentException("The 'EncryptUtility.EncryptionChoiceString' property cannot be set to null.");

                Choice choice;
                if (HashEncryptionChoices.TryGetValue(value, out choice))
                    SetEncryptionChoice(choice);
                else
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "The 'EncryptUtility.EncryptionChoiceString' property choice '{0}' is not valid.",
                            value));
            }
        }

        public bool IsAsymmetric {
            get { return _choice == Choice.AsymmetricRSA; }
        }

        public bool IsHash {
            // Relies on the enum order: the six hash members sit together from HashMD5 to
            // HashSHA512.
            get { return _choice >= Choice.HashMD5 && _choice <= Choice.HashSHA512; }
        }

        public bool IsSymmetric {
            // Same range test over the four symmetric members. AsymmetricRSA is the only value
            // outside both ranges.
            get { return _choice >= Choice.SymmetricDES && _choice <= Choice.SymmetricTripleDES; }
        }

        public string KeyFilePrivate {
            get { return _keyFilePrivate; }
            set { _keyFilePrivate = value; }
        }

        public string KeyFilePublic {
            get { return _keyFilePublic; }
            set { _keyFilePublic = value; }
        }

        public byte[] KeyHmac {
            get { return _keyHmac; }
            set {
                // A reference comparison, so assigning the same array instance skips the rebuild.
                if (_keyHmac == value)
                    return;

                _keyHmac = value;
                // Rebuilds the hash object so the new key, or the switch back to a plain hash when
                // null, takes effect. Other choices keep the new key only for later use.
                if (IsHash)
                    SetKeySize(0);
            }
        }

        public int KeySize {
            get { return _keySize; }
            set { SetKeySize(value); }
        }

        public bool OutputKeyFiles {
            get { return _outputKeyFiles; }
            set { _outputKeyFiles = value; }
        }

        /// <summary>
        /// Resets both file names to the defaults for the current choice. Hash choices end with no
        /// key files, and symmetric choices with no public file.
        /// </summary>
        public void SetDefaultKeyFiles() {
            lock (_lockObject) {
                _keyFilePublic = null;

                switch (_choice) {
                    case Choice.SymmetricDES:
                        _keyFilePrivate = DefaultKeyFileSymmetricDES;
                        break;

                    case Choice.SymmetricRC2:
                        _keyFilePrivate = DefaultKeyFileSymmetricRC2;
                        break;

                    case Choice.SymmetricRijndael:
                        _keyFilePrivate = DefaultKeyFileSymmetricRijndael;
                        break;

                    case Choice.SymmetricTripleDES:
                        _keyFilePrivate = DefaultKeyFileSymmetricTripleDES;
                        break;

                    case Choice.AsymmetricRSA:
                        _keyFilePrivate = DefaultKeyFilePrivateAsymmetricRSA;
                        _keyFilePublic = DefaultKeyFilePublicAsymmetricRSA;
                        break;

                    default:
                        _keyFilePrivate = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Computes a Luhn check digit over the payload, treating the right-most character as the
        /// one next to the check digit. It is doubled, then every second character leftwards is
        /// doubled.
        /// </summary>
        public static byte LuhnCheckDigit(string payload) {
            var sum = 0;
            for (var i = 0; i < payload.Length; ++i) {
                var c = payload[i];
                // Letters are accepted, but c - '0' maps them to values above 9. For example, 'A'
                // gives 17, so they do not behave as single digits.
                if (c >= '0' && c <= '9' || c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z') {
                    var _c = c - '0';
                    var k = 0;
                    // For digits, 2*d - (d/5)*9 is the Luhn doubling with digit sum. For example,
                    // 7 gives 14 - 9 = 5, which is 1 + 4. A digit of 4 or less just doubles.
                    if ((payload.Length - 1 - i) % 2 == 0)
                        k = 2 * _c - _c / 5 * 9;
                    else
                        k = _c;

                    sum += k;
                }
                else {
                    throw new EncryptUtilityException(string.Format(CultureInfo.InvariantCulture, "Invalid character {0} found", c));
                }
            }
            // Trace for "12": '2' is right-most and doubled to 4, '1' counts as 1, so the sum is
            // 5. Adding 10 gives 15.
            sum = Math.Abs(sum) + 10;
            // The digit that brings the sum to a multiple of 10: for 15, (10 - 5) % 10 = 5. The
            // outer % 10 turns 10 into 0 when the sum already ends in 0.
            var result = (byte)((10 - sum % 10) % 10);

            return result;
        }

        /// <summary>
        /// Only drops the references to the algorithm objects and marks the instance disposed. The
        /// instance has no disposed check, so later calls still reach the algorithm fields.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    _algAsymmetric = null;
                    _algHash = null;
                    _algSymmetric = null;
                }

                _isDisposed = true;
            }
        }

        #region Protected

        /// <summary>
        /// The lock is re-entered inside SetKeySize and SetDefaultKeyFiles. Monitor locks are
        /// re-entrant, so this nesting does not block.
        /// </summary>
        protected void SetEncryptionChoice(Choice choice) {
            lock (_lockObject) {
                _choice = choice;
                // Keeps the string form in step with the enum through the shared index order.
                _choiceString = EncryptionChoices[(int)_choice];
                // Passes the current size so a switch of algorithm keeps it when it is valid. For
                // example, going from Rijndael 256 to TripleDES falls back to 192, because 256 is
                // outside 128 to 192.
                SetKeySize(_keySize);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        protected void SetKeySize(int keySize) {
            // Read before the lock is taken. Whether an HMAC is built depends on _keyHmac at this
            // point.
            var hmac = _keyHmac != null;

            lock (_lockObject) {
                // Hash choices ignore the requested size and report the digest length instead,
                // such as 256 for SHA-256 or 160 for RIPEMD-160.
                _keySize = 0;
                switch (_choice) {
                    case Choice.HashMD5:
                        if (!hmac)
                            _algHash = new MD5CryptoServiceProvider();
                        else
                            _algHash = new HMACMD5(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashRIPEMD160:
                        if (!hmac)
                            _algHash = new RIPEMD160Managed();
                        else
                            _algHash = new HMACRIPEMD160(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA1:
                        if (!hmac)
                            _algHash = new SHA1CryptoServiceProvider();
                        else
                            _algHash = new HMACSHA1(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA256:
                        if (!hmac)
                            _algHash = new SHA256CryptoServiceProvider();
                        else
                            _algHash = new HMACSHA256(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA384:
                        if (!hmac)
                            _algHash = new SHA384CryptoServiceProvider();
                        else
                            _algHash = new HMACSHA384(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA512:
                        if (!hmac)
                            _algHash = new SHA512CryptoServiceProvider();
                        else
                            _algHash = new HMACSHA512(_keyHmac);
                        _keySize = _algHash.HashSize;
                        break;

                    // Accepts 384 to 16384 bits in steps of 8, otherwise 2048. A new provider
                    // means a new key pair, discarding any key loaded with FromXmlString.
                    case Choice.AsymmetricRSA:
                        if (keySize >= 384 && keySize <= 16384 && keySize % 8 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 2048;
                        _algAsymmetric = new RSACryptoServiceProvider(_keySize);
                        // Replaces a file name left over from a symmetric choice, so RSA keys do
                        // not overwrite a symmetric default key file. A custom name is kept.
                        if (_keyFilePrivate == null || IsDefaultSymmetricKeyFile(_keyFilePrivate))
                            _keyFilePrivate = DefaultKeyFilePrivateAsymmetricRSA;
                        if (_keyFilePublic == null)
                            _keyFilePublic = DefaultKeyFilePublicAsymmetricRSA;
                        break;

                    // DES always uses 64 bits, whatever size was requested.
                    case Choice.SymmetricDES:
                        _keySize = 64;
                        _algSymmetric = new DESCryptoServiceProvider();
                        break;

                    case Choice.SymmetricRC2:
                        if (keySize >= 40 && keySize <= 128 && keySize % 8 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 128;
                        _algSymmetric = new RC2CryptoServiceProvider();
                        _algSymmetric.KeySize = _keySize;
                        break;

                    // In C# the position of default does not matter: it handles SymmetricRijndael,
                    // with 128, 192 or 256 bits accepted and 256 as the fallback.
                    default:
                        if (keySize >= 128 && keySize <= 256 && keySize % 64 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 256;
                        _algSymmetric = new RijndaelManaged();
                        _algSymmetric.KeySize = _keySize;
                        break;

                    case Choice.SymmetricTripleDES:
                        if (keySize >= 128 && keySize <= 192 && keySize % 64 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 192;
                        _algSymmetric = new TripleDESCryptoServiceProvider();
                        _algSymmetric.KeySize = _keySize;
                        break;
                }

                // Symmetric choices get a default file name only when none is set, so a custom
                // KeyFilePrivate survives a change of algorithm.
                if (IsSymmetric) {
                    if (_keyFilePrivate == null)
                        SetDefaultKeyFiles();
                }
            }
        }

        #endregion

        #region Private

        private byte[] EncryptHash(byte[] input) {
            return _algHash.ComputeHash(input);
        }

        private static bool IsDefaultSymmetricKeyFile(string file) {
            return file == DefaultKeyFileSymmetricDES || file == DefaultKeyFileSymmetricRC2 ||
                   file == DefaultKeyFileSymmetricRijndael || file == DefaultKeyFileSymmetricTripleDES;
        }

        /// <summary>
        /// Opens the key file before encrypting, so a bad path fails before any work.
        /// FileMode.Create truncates an existing file.
        /// </summary>
        private byte[] EncryptSymmetric(byte[] input, out byte[] keyPrivate) {
            byte[] result = null;
            FileStream fs = null;
            try {
                if (_outputKeyFiles)
                    fs = new FileStream(_keyFilePrivate, FileMode.Create, FileAccess.Write, FileShare.None);

                using (var memStream = new MemoryStream(input.Length * 2)) {
                    // A fresh IV and key for every call. Output from one call can only be
                    // decrypted with the key returned by that same call.
                    _algSymmetric.GenerateIV();
                    _algSymmetric.GenerateKey();

                    using (var cryptStream =
                        new CryptoStream(memStream, _algSymmetric.CreateEncryptor(), CryptoStreamMode.Write)) {
                        cryptStream.Write(input, 0, input.Length);
                        cryptStream.FlushFinalBlock();
                        result = memStream.ToArray();

                        memStream.Close();
                        cryptStream.Close();
                    }

                    // The file gets the same layout as keyPrivate: key bytes then IV, which is
                    // what DecryptSymmetric and EncryptSymmetricWithExistingKey split back apart.
                    if (_outputKeyFiles) {
                        fs.Write(_algSymmetric.Key, 0, _algSymmetric.Key.Length);
                        fs.Write(_algSymmetric.IV, 0, _algSymmetric.IV.Length);
                        fs.Close();
                    }

                    // The IV length varies by algorithm, for example 8 bytes for DES and 16 for
                    // Rijndael. The split on the way back uses KeySize, not a stored length.
                    keyPrivate = new byte[_algSymmetric.Key.Length + _algSymmetric.IV.Length];
                    Array.Copy(_algSymmetric.Key, 0, keyPrivate, 0, _algSymmetric.Key.Length);
                    Array.Copy(_algSymmetric.IV, 0, keyPrivate, _algSymmetric.Key.Length, _algSymmetric.IV.Length);
                }
            }
            finally {
                // Disposes the file stream even when encryption throws. Calling Dispose after
                // Close has no further effect.
                if (_outputKeyFiles)
                    fs.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Encrypts with the key pair the provider currently holds and exports both halves. Passing
        /// false to Encrypt selects PKCS#1 v1.5 padding, which limits how long the input can be for
        /// a given key size.
        /// </summary>
        private byte[] EncryptAsymmetric(byte[] input, out byte[] keyPrivate, out byte[] keyPublic) {
            byte[] result = null;
            byte[] tempKeyPrivate = null;
            string xmlPrivate = null;
            string xmlPublic = null;
            FileStream fsPrivate = null;
            FileStream fsPublic = null;

            var rsaProvider = (RSACryptoServiceProvider)_algAsymmetric;
            try {
                if (_outputKeyFiles) {
                    fsPublic = new FileStream(_keyFilePublic, FileMode.Create, FileAccess.Write, FileShare.None);
                    fsPrivate = new FileStream(_keyFilePrivate, FileMode.Create, FileAccess.Write, FileShare.None);
                }

                result = rsaProvider.Encrypt(input, false);
                // ToXmlString(true) includes the private parameters. ToXmlString(false) gives only
                // the modulus and exponent.
                tempKeyPrivate = Encoding.UTF8.GetBytes(rsaProvider.ToXmlString(true));
                var tempKeyPublic = Encoding.UTF8.GetBytes(rsaProvider.ToXmlString(false));
                xmlPrivate = Convert.ToBase64String(tempKeyPrivate);
                xmlPublic = Convert.ToBase64String(tempKeyPublic);
                keyPrivate = Encoding.UTF8.GetBytes(xmlPrivate);
                keyPublic = Encoding.UTF8.GetBytes(xmlPublic);

                if (_outputKeyFiles) {
                    fsPrivate.Write(keyPrivate, 0, keyPrivate.Length);
                    fsPublic.Write(keyPublic, 0, keyPublic.Length);
                    fsPrivate.Close();
                    fsPublic.Close();
                }
            }
            finally {
                if (_outputKeyFiles) {
                    fsPrivate.Dispose();
                    fsPublic.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Encrypts with a given Key-then-IV blob, or with the contents of KeyFilePrivate when key
        /// is null. A read failure or a bad key length is wrapped in EncryptUtilityException.
        /// </summary>
        private byte[] EncryptSymmetricWithExistingKey(byte[] input, byte[] keyPrivate) {
            var tempKeyPrivate = keyPrivate;
            byte[] result = null;
            byte[] key = null;
            byte[] iv = null;
            int lenIv;
            ICryptoTransform encryptor = null;

            if (tempKeyPrivate == null)
                try {
                    tempKeyPrivate = File.ReadAllBytes(_keyFilePrivate);
                }
                catch (Exception ex) {
                    throw new EncryptUtilityException("The keyPrivate parameter was null and the private key file could not be read.", ex);
                }

            try {
                // The blob length must fit the current algorithm. If the Key or IV setter rejects
                // a length, it surfaces as the wrapped exception below.
                lenIv = tempKeyPrivate.Length - _algSymmetric.KeySize / 8;
                iv = new byte[lenIv];
                key = new byte[tempKeyPrivate.Length - lenIv];
                Array.Copy(tempKeyPrivate, 0, key, 0, key.Length);
                Array.Copy(tempKeyPrivate, key.Length, iv, 0, iv.Length);

                _algSymmetric.IV = iv;
                _algSymmetric.Key = key;

                encryptor = _algSymmetric.CreateEncryptor();
            }
            catch (Exception ex) {
                throw new EncryptUtilityException("The encryptor could not be initialized. The key appears to be invalid.", ex);
            }

            using (var memStream = new MemoryStream(input.Length * 2)) {
                using (var cryptStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write)) {
                    cryptStream.Write(input, 0, input.Length);
                    cryptStream.FlushFinalBlock();
                    result = memStream.ToArray();

                    memStream.Close();
                    cryptStream.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads a Base64-wrapped public key XML into the shared provider, replacing the key pair
        /// it held, then encrypts with it.
        /// </summary>
        private byte[] EncryptAsymmetricWithExistingKey(byte[] input, byte[] keyPublic) {
            string xmlPublic = null;

            var rsaProvider = (RSACryptoServiceProvider)_algAsymmetric;

            try {
                if (keyPublic == null)
                    try {
                        xmlPublic = File.ReadAllText(_keyFilePublic);
                    }
                    catch (Exception ex) {
                        throw new EncryptUtilityException("The key parameter was null and the public key file could not be read.", ex);
                    }
                else
                    xmlPublic = Encoding.UTF8.GetString(keyPublic);

                // Undoes the export format: text to Base64 bytes to UTF-8 XML, the reverse of
                // EncryptAsymmetric.
                keyPublic = Convert.FromBase64String(xmlPublic);
                xmlPublic = Encoding.UTF8.GetString(keyPublic);
                rsaProvider.FromXmlString(xmlPublic);
            }
            catch (Exception ex) {
                throw new EncryptUtilityException("The encryptor could not be initialized. The key appears to be invalid.", ex);
            }

            var result = rsaProvider.Encrypt(input, false);
            return result;
        }

        /// <summary>
        /// Splits the key blob the same way as the encrypt paths. It does not catch errors, so a
        /// missing key file or a wrong key length throws directly.
        /// </summary>
        private byte[] DecryptSymmetric(byte[] input, byte[] keyPrivate) {
            byte[] result = null;
            var buffer = new byte[input.Length * 2];
            var amt = 0;

            byte[] key = null;
            var allKeyBytes = (keyPrivate != null) ? keyPrivate : File.ReadAllBytes(_keyFilePrivate);

            var lenIv = allKeyBytes.Length - _algSymmetric.KeySize / 8;
            var iv = new byte[lenIv];
            key = new byte[allKeyBytes.Length - lenIv];
            Array.Copy(allKeyBytes, 0, key, 0, key.Length);
            Array.Copy(allKeyBytes, key.Length, iv, 0, iv.Length);
            _algSymmetric.IV = iv;
            _algSymmetric.Key = key;


            using (var memStream = new MemoryStream(input)) {
                using (var cryptStream = new CryptoStream(memStream, _algSymmetric.CreateDecryptor(), CryptoStreamMode.Read)) {
                    int read;
                    // CryptoStream may return fewer bytes than asked for, so the loop reads until
                    // it returns 0. Only the first amt bytes of the buffer are kept.
                    while ((read = cryptStream.Read(buffer, amt, buffer.Length - amt)) > 0)
                        amt += read;
                    result = new byte[amt];
                    Array.Copy(buffer, 0, result, 0, amt);

                    memStream.Close();
                    cryptStream.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Expects the private key in the Base64-of-XML format produced by EncryptAsymmetric, as
        /// the argument or in KeyFilePrivate.
        /// </summary>
        private byte[] DecryptAsymmetric(byte[] input, byte[] keyPrivate) {
            byte[] result = null;
            string xmlPrivate = null;

            if (keyPrivate == null)
                xmlPrivate = File.ReadAllText(_keyFilePrivate);
            else
                xmlPrivate = Encoding.UTF8.GetString(keyPrivate);

            keyPrivate = Convert.FromBase64String(xmlPrivate);
            xmlPrivate = Encoding.UTF8.GetString(keyPrivate);

            var rsaProvider = (RSACryptoServiceProvider)_algAsymmetric;
            rsaProvider.FromXmlString(xmlPrivate);
            // The padding flag must match the false used when encrypting, or decryption fails.
            result = rsaProvider.Decrypt(input, false);

            return result;
        }

        #endregion

        /// <summary>
        /// The member order is relied on by EncryptionChoices indexing and by the range tests in
        /// IsHash and IsSymmetric. New members must keep those groups together.
        /// </summary>
        public enum Choice {
            HashMD5,
            HashRIPEMD160,
            HashSHA1,
            HashSHA256,
            HashSHA384,
            HashSHA512,
            SymmetricDES,
            SymmetricRC2,
            SymmetricRijndael,
            SymmetricTripleDES,
            AsymmetricRSA
        }
    }
}
