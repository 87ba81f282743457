using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Utility object for encrypting and decrypting data. This comes with its own 
    /// unique set of problems because there are several different algorithms that 
    /// can be used. The 'EncryptUtility' class was built to handle all encryption
    /// secenarios in a consistent, yet type-safe way.
    /// </summary>
    public class EncryptUtility : IDisposable
    {
        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashMD5 = "md5";

        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashRIPEMD160 = "ripemd160";

        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashSHA1 = "sha1";

        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashSHA256 = "sha256";

        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashSHA384 = "sha384";

        /// <summary>
        /// The name of one of the hash algorithms available
        /// </summary>
        public const string EncryptionHashSHA512 = "sha512";

        /// <summary>
        /// The name of one of the symmetric algorithms available
        /// </summary>
        public const string EncryptionSymmetricDES = "des";

        /// <summary>
        /// The name of one of the symmetric algorithms available
        /// </summary>
        public const string EncryptionSymmetricRC2 = "rc2";

        /// <summary>
        /// The name of one of the symmetric algorithms available
        /// </summary>
        public const string EncryptionSymmetricRijndael = "rijndael";

        /// <summary>
        /// The name of one of the symmetric algorithms available
        /// </summary>
        public const string EncryptionSymmetricTripleDES = "tripledes";

        /// <summary>
        /// The name of one of the asymmetric algorithms available
        /// </summary>
        public const string EncryptionAsymmetricRSA = "rsa";

        /// <summary>
        /// The default key file name used for the private key of the 'sym_des' symmetric algorithm
        /// </summary>
        public const string DefaultKeyFileSymmetricDES = "sym_des.key";

        /// <summary>
        /// The default key file name used for the private key of the 'sym_rc2' symmetric algorithm
        /// </summary>
        public const string DefaultKeyFileSymmetricRC2 = "sym_rc2.key";

        /// <summary>
        /// The default key file name used for the private key of the 'rijndael' symmetric algorithm
        /// </summary>
        public const string DefaultKeyFileSymmetricRijndael = "sym_rijndael.key";

        /// <summary>
        /// The default key file name used for the private key of the 'sym_3des' symmetric algorithm
        /// </summary>
        public const string DefaultKeyFileSymmetricTripleDES = "sym_tripledes.key";

        /// <summary>
        /// The default key file name used for the public key of the 'asym_rsa' asymmetric algorithm
        /// </summary>
        public const string DefaultKeyFilePublicAsymmetricRSA = "asym_rsa_public.key";

        /// <summary>
        /// The default key file name used for the private key of the 'asym_rsa' asymmetric algorithm
        /// </summary>
        public const string DefaultKeyFilePrivateAsymmetricRSA = "asym_rsa_private.key";

        /// <summary>
        /// File extension used for key files
        /// </summary>
        private const string KeyFileExtension = ".key";

        /// <summary>
        /// File prefix used for symetric key files
        /// </summary>
        private const string SymmetricPrefix = "sym_";

        /// <summary>
        /// File prefix used for asymetric key files
        /// </summary>
        private const string AsymmetricPrefix = "asym_";

        /// <summary>
        /// An array of the string version of the encryption algorithm choices available
        /// </summary>
        private static readonly string[] EncryptionChoices;

        /// <summary>
        /// A dictionary of the string version of the encryption algorithms mapping to the
        /// type version of the algorithms
        /// </summary>
        private static readonly Dictionary<string, Choice>
            HashEncryptionChoices;

        // used to protect data from multiple concurrent thread access
        private object _lockObject = new object();

        private AsymmetricAlgorithm _algAsymmetric;
        private EncryptUtility.Choice _choice = EncryptUtility.Choice.SymmetricRijndael;
        private string _choiceString = EncryptUtility.EncryptionChoices[7];
        private int _keySize = 256;
        // whether or not key files are written to disk
        private bool _outputKeyFiles = true;

        // used to identify when this object has had it's Dispose() function called
        private bool _isDisposed;
        private byte[] _keyHmac;
        // the hash algorithm used
        private HashAlgorithm _algHash;
        // filename to output private key
        private string _keyFilePrivate;
        // filename to output public key
        private string _keyFilePublic;
        // the symmetric algorithm used
        private SymmetricAlgorithm _algSymmetric;

        /// <summary>
        /// Contains the current encryption choice used
        /// </summary>
        public enum Choice
        {
            /// <summary>
            /// The indentifier for the HashMD5 algorithm as an EncryptUtility.Choice
            /// </summary>
            HashMD5 = 0,

            /// <summary>
            /// The indentifier for the HashRIPEMD160 algorithm as an EncryptUtility.Choice
            /// </summary>

            HashRIPEMD160 = 1,

            /// <summary>
            /// The indentifier for the HashSHA1 algorithm as an EncryptUtility.Choice
            /// </summary>

            HashSHA1 = 2,

            /// <summary>
            /// The indentifier for the HashSHA256 algorithm as an EncryptUtility.Choice
            /// </summary>

            HashSHA256 = 3,

            /// <summary>
            /// The indentifier for the HashSHA384 algorithm as an EncryptUtility.Choice
            /// </summary>
            HashSHA384 = 4,

            /// <summary>
            /// The indentifier for the HashSHA512 algorithm as an EncryptUtility.Choice
            /// </summary>
            HashSHA512 = 5,

            /// <summary>
            /// The indentifier for the SymmetricDES algorithm as an EncryptUtility.Choice
            /// </summary>
            SymmetricDES = 6,

            /// <summary>
            /// The indentifier for the SymmetricRC2 algorithm as an EncryptUtility.Choice
            /// </summary>
            SymmetricRC2 = 7,

            /// <summary>
            /// The indentifier for the SymmetricRijndael algorithm as an EncryptUtility.Choice
            /// </summary>
            SymmetricRijndael = 8,

            /// <summary>
            /// The indentifier for the SymmetricTripleDES algorithm as an EncryptUtility.Choice
            /// </summary>
            SymmetricTripleDES = 9,

            /// <summary>
            /// The indentifier for the AsymmetricRSA algorithm as an EncryptUtility.Choice
            /// </summary>
            AsymmetricRSA = 10,
            // names used by the back-end data objects for the choices above
            MD5 = HashMD5, SHA256 = HashSHA256,
            AES_Rinjdael = SymmetricRijndael, Aes256 = SymmetricRijndael, Rijndael128 = SymmetricRijndael, Rinjdael = SymmetricRijndael, Symmetric_Rijndael_256 = SymmetricRijndael,
        }

        #region Class Constructor

        /// <summary>
        /// Static constructor that builds the lookup tables of the available encryption choices
        /// </summary>
        static EncryptUtility()
        {
            // The order of this array must match the numeric values of Choice, because
            // SetEncryptionChoice looks the name up as EncryptionChoices[(int)choice]. A name
            // placed out of order gives a choice the wrong string, and a Choice value past the end
            // throws IndexOutOfRangeException.
            EncryptionChoices = new string[]
            {
                EncryptionHashMD5,
                EncryptionHashRIPEMD160,
                EncryptionHashSHA1,
                EncryptionHashSHA256,
                EncryptionHashSHA384,
                EncryptionHashSHA512,
                EncryptionSymmetricDES,
                EncryptionSymmetricRC2,
                EncryptionSymmetricRijndael,
                EncryptionSymmetricTripleDES,
                EncryptionAsymmetricRSA
            };

            // Maps names back to Choice for the EncryptionChoiceString setter. Add throws on a
            // duplicate key, so every name constant must be distinct, or the static constructor
            // fails and the type cannot be used at all (TypeInitializationException). The capacity
            // is only a sizing hint.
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

        /// <summary>
        /// Default for EncryptUtility creates an object that uses the default Rijndael encryption (a symemtric key encryption)
        /// </summary>
        public EncryptUtility()
            : this(EncryptUtility.Choice.SymmetricRijndael, 0, true)
        {
        }

        /// <summary>
        /// Constructor for EncryptUtility builds an object that allows one to custromize which encryption algorithm is used
        /// </summary>
        /// <param name="choice">The encryption algorithm choice you'd like to use</param>
        public EncryptUtility(EncryptUtility.Choice choice)
            : this(choice, 0, true)
        {
        }

        /// <summary>
        /// Constructor for EncryptUtility builds an object that allows one to customize which
        /// encryption algorithm is used and whether or not the utility creates key files
        /// </summary>
        /// <param name="choice">The encryption algoritm choice you'd like to use</param>
        /// <param name="outputKeyFiles">The decision on whether the utility should create
        /// key files or not</param>
        /// <example><code>
        /// // HashMD5 does not require keys
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.HashMD5);
        /// byte[] encrypted = encrypter.Encrypt("Message to be encrypted");
        ///
        /// // SymmetricRC2 requires a keypair
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRC2);
        /// byte[] encrypted = encrypter.Encrypt("Message to be encrypted");
        ///
        /// // SymmetricRC2 requires a keypair and by specifying the 'false' parameter the keys
        /// // are returned in the out parameter
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRC2, false);
        /// byte[] keyPrivate, keyPublic;
        /// byte[] encrypted = encrypter.Encrypt("Message to be encrypted", out keyPrivate, out keyPublic);
        /// </code></example>
        public EncryptUtility(EncryptUtility.Choice choice, bool outputKeyFiles)
            : this(choice, 0, outputKeyFiles)
        {
        }

        /// <summary>
        /// Constructor for EncryptUtility builds an object that allows one to customize which
        /// encryption algorithm is used and the key size
        /// </summary>
        /// <param name="choice">The encryption algorithm choice you'd like to use</param>
        /// <param name="keySize">The key size you'd like to use</param>
        public EncryptUtility(EncryptUtility.Choice choice, int keySize)
            : this(choice, keySize, true)
        {
        }

        /// <summary>
        /// Constructor for EncryptUtility builds an object that allows one to control every 
        /// aspect of its construction. When using this constructor, the user is able to define
        /// the encryption algorithm to use, the key size and whether or not to create key files
        /// </summary>
        /// <param name="choice">The encryption algoritm choice you'd like to use</param>
        /// <param name="keySize">The key size you'd like to use</param>
        /// <param name="outputKeyFiles">Whether the utility should create and save key files</param>
        /// <summary>
        /// Symmetric (Rijndael/AES) encryption set up like the given algorithm object: its key
        /// size, cipher mode and padding apply. No key files are written.
        /// </summary>
        public EncryptUtility(SymmetricAlgorithm algorithm)
            : this(Choice.SymmetricRijndael, algorithm.KeySize, false)
        {
            _algSymmetric.Mode = algorithm.Mode;
            _algSymmetric.Padding = algorithm.Padding;
        }

        public EncryptUtility(EncryptUtility.Choice choice, int keySize, bool outputKeyFiles)
        {
            // assign member variables
            _outputKeyFiles = outputKeyFiles;

            // call SetEncryptionChoice to take advantage of its argument checking
            SetEncryptionChoice(choice);

            // call SetKeySize to also validate the given key size
            if (0 < keySize)
                SetKeySize(keySize);
        }

        #endregion Class Constructor

        #region Class Destructor

        /// <summary>
        /// Finalizer for EncryptUtility. This function makes sure than any critical resources
        /// that have not been released will be released
        /// </summary>
        ~EncryptUtility()
        {
            // Called with false from the finalizer. Only the disposing branch touches fields, so
            // the finalizer does nothing beyond setting the flag.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose function used to indicate whether or not the class should be disposed
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion Class Destructor

        #region GetEncryptChoices

        /// <summary>
        /// Returns a string array of the encryption choices as strings
        /// </summary>
        /// <returns>A string array of encryption choices</returns>
        public static string[] GetEncryptChoices()
        {
            // return new copy of this array to keep a user from accidentally 
            // changing values in our original array
            string[] arrRetval = new string[EncryptionChoices.Length];
            Array.Copy(EncryptionChoices, arrRetval, arrRetval.Length);
            return arrRetval;
        }

        #endregion GetEncryptChoices

        #region Encrypt

        #region Non-Symmetric

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.HashMD5);
        /// byte[] encoded = encrypter.Encrypt("My message");
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(byte[] input)
        {
            byte[] keyPrivate = null;
            byte[] keyPublic = null;
            // The discarded out keys are still written to key files when OutputKeyFiles is true.
            // When it is false, the generated symmetric or RSA key is lost and the result cannot
            // be decrypted.
            return this.Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="keyPrivate">The private key generated after encryption</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, false);
        /// byte[] keyPrivate, encrypted;
        /// encrypted = encrypter.Encrypt("My message", out keyPrivate);
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(byte[] input, out byte[] keyPrivate)
        {
            byte[] keyPublic = null;
            // Only RSA produces a public key, so for the other choices nothing is lost by
            // discarding it.
            return this.Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="keyPrivate">The private key generated after encryption</param>
        /// <param name="keyPublic">The public key generated after encryption</param>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(byte[] input, out byte[] keyPrivate, out byte[] keyPublic)
        {
            byte[] encrypted = null;
            keyPrivate = null;
            keyPublic = null;

            // The lock covers the choice, the algorithm objects and key generation, so concurrent
            // calls on one object run one at a time.
            lock (_lockObject)
            {
                // The final else catches every remaining choice, so any new member outside both
                // ranges goes down the RSA path and casts _algAsymmetric to RSA.
                if (IsHash)
                    encrypted = EncryptHash(input);
                else if(IsSymmetric)
                    encrypted = EncryptSymmetric(input, out keyPrivate);
                else
                    encrypted = EncryptAsymmetric(input, out keyPrivate, out keyPublic);
            }

            return encrypted;
        }

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.HashMD5);
        /// byte[] encoded = encrypter.Encrypt("My message");
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(string input)
        {
            byte[] keyPrivate = null;
            byte[] keyPublic = null;
            return this.Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="keyPrivate">The private key generated after encryption</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, false);
        /// byte[] keyPrivate, encrypted;
        /// encrypted = encrypter.Encrypt("My message", out keyPrivate);
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(string input, out byte[] keyPrivate)
        {
            byte[] keyPublic = null;
            return this.Encrypt(input, out keyPrivate, out keyPublic);
        }

        /// <summary>
        /// Encrypts a message using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="keyPrivate">The private key generated after encryption</param>
        /// <param name="keyPublic">The public key generated after encryption</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.AsymmetricRSA, false);
        /// byte[] keyPrivate, keyPublic, encrypted;
        /// encrypted = encrypter.Encrypt("My message", out keyPrivate, out keyPublic);
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(string input, out byte[] keyPrivate, out byte[] keyPublic)
        {
            // Strings are encoded as UTF-8 and DecryptString decodes with UTF-8, so text
            // round-trips through these pairs. A null string throws ArgumentNullException from
            // GetBytes.
            return this.Encrypt(Encoding.UTF8.GetBytes(input), out keyPrivate, out keyPublic);
        }

        #endregion

        /// <summary>
        /// Encrypts a file using the algorithm specified while instantiating this object
        /// </summary>
        /// <param name="inputFile">The name of the file to be encrypted</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility();
        /// byte[] encoded = encrypter.EncryptFile("File to encrypt");
        /// </code></example>
        /// <returns>Encrypted data as a byte array</returns>
        public byte[] EncryptFile(string inputFile)
        {
            // The whole file is read into memory, and the result is returned rather than written
            // to disk.
            return this.Encrypt(File.ReadAllBytes(inputFile));
        }

        /// <summary>
        /// Encrypts a message using only the symmetric algorithm specified while
        /// instantiating this object with the given key
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="key">The key to use when encrypting. If this value is "null" an
        /// exception will be thrown. If the symmetric algorithm is set to DES then the key length must
        /// be .SymmetricAlgorithm.KeySize / 8 -1 bytes long with the last byte reserved
        /// for the IV. Otherwise the key length should be (SymmetricAlgorithm.KeySize+SymmetricAlgorithm.BlockSize) / 8 bytes
        /// long with the last SymmetricAlgorithm.BlockSize/8 bytes reserved for the IV.
        /// If needed all private keys as the output can be passed back to this function
        /// as the key.</param>
        /// <remarks>Function throws an exception in the case where choice is a hash algorithm</remarks>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, false);
        /// byte[] keyPrivate, encrypted;
        /// encrypted = encrypter.Encrypt("My message");
        /// byte[] encrypted_again = encrypter.Encrypt("My message", keyPrivate);
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] Encrypt(byte[] input, byte[] key)
        {
            byte[] retVal = null;

            // The capacity is only a starting size, and the stream grows if the ciphertext is
            // larger. Zero-length input gives a capacity of zero but still produces one padding
            // block.
            using (MemoryStream mem = new MemoryStream(input.Length * 2))
            {
                // The passed key is the algorithm key followed by the IV. The split uses the
                // algorithm's current KeySize, so the key must come from the same algorithm at the
                // same key size. Example for Aes at 256 bits: a 48-byte key gives 48 - 32 = 16 IV
                // bytes and a 32-byte key. If the key is shorter than KeySize / 8, ivByteCount is
                // negative and the array allocation throws OverflowException.
                int ivByteCount = key.Length - _algSymmetric.KeySize / 8;
                byte[] IV = new byte[ivByteCount];
                byte[] key2 = new byte[key.Length - ivByteCount];

                // get key and iv from data passed in as the 'key'
                Array.Copy(key, 0, key2, 0, key2.Length);
                Array.Copy(key, key2.Length, IV, 0, IV.Length);

                // set iv and key into encryption algorithm
                _algSymmetric.IV = IV;
                // Key and IV must both be in place before CreateEncryptor, which captures them. A
                // Key or IV of a length the algorithm does not accept is rejected with
                // CryptographicException.
                _algSymmetric.Key = key2;

                using (CryptoStream cryptStream = new CryptoStream(mem, _algSymmetric.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // write all of the contents of the 'input' parameter to our crypt stream, flush/close the 
                    // crypt stream and send our encrypted data back as a byte array
                    cryptStream.Write(input, 0, input.Length);
                    // FlushFinalBlock writes the padded last block, so reading the memory stream
                    // before this call would miss up to one block of ciphertext. With the default
                    // PKCS7 padding and a 16-byte block, 10 bytes become 16 and 16 bytes become
                    // 32.
                    cryptStream.FlushFinalBlock();
                    retVal = mem.ToArray();

                    // close encryption stream
                    mem.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Encrypts a message using only the algorithm specified while instantiating this utility
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="key">The key to use when encrypting. If this value is "null" the key
        /// is read from the key file. If the symmetric algorithm is set to DES then the key length
        /// must be .SymmetricAlgorithm.KeySize / 8 -1 bytes long with the last byte reserved
        /// for the IV. Otherwise the key length should be (SymmetricAlgorithm.KeySize+SymmetricAlgorithm.BlockSize) / 8 bytes
        /// long with the last SymmetricAlgorithm.BlockSize/8 bytes reserved for the IV.
        /// If needed all private keys as the output can be passed back to this function
        /// as the key.</param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael);
        /// string msg = "My Message";
        /// byte[] keyPrivate, encrypted;
        /// encrypted = encrypter.EncryptWithExistingKey(msg);
        /// byte[] encrypted_again = encrypter.EncryptWithExistingKey(msg, keyPrivate);
        /// </code></example>
        /// <param name="doNotRaiseExceptions">
        /// Whether this function should or should not raise exceptions. If this value is True
        /// then no exceptions are raised, the exception is logged and instead the return value will be null.
        /// 
        /// If this value is False, then exceptions are raised (if they occur).
        /// </param>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] EncryptWithExistingKey(string input, byte[] key = null, bool doNotRaiseExceptions = true)
        {

            return this.EncryptWithExistingKey(Encoding.UTF8.GetBytes(input), key, doNotRaiseExceptions);

        }

        /// <summary>
        /// Encrypts a message using only the algorithm specified while instantiating this utility
        /// </summary>
        /// <param name="input">The message to be encrypted</param>
        /// <param name="key">
        /// The key to use when encrypting. 
        /// 
        /// If this value is "null" the key is read from the key file. If the symmetric algorithm is 
        /// set to DES then the key length must be .SymmetricAlgorithm.KeySize / 8 -1 bytes long with the last byte 
        /// reserved for the IV. 
        /// 
        /// Otherwise the key length should be 
        /// (SymmetricAlgorithm.KeySize+SymmetricAlgorithm.BlockSize) / 8 bytes long with the last 
        /// SymmetricAlgorithm.BlockSize/8 bytes reserved for the IV.
        /// 
        /// If needed all private keys as the output can be passed back to this function
        /// as the key.
        /// </param>
        /// <param name="doNotRaiseExceptions">
        /// Whether this function should or should not raise exceptions. If this value is True
        /// then no exceptions are raised, the exception is logged and instead the return value will be null.
        /// 
        /// If this value is False, then exceptions are raised (if they occur).
        /// </param>
        /// <example><code>
        /// EncryptUtility encrypter = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael);
        /// string msg = "My Message";
        /// byte[] keyPrivate, encrypted;
        /// encrypted = encrypter.EncryptWithExistingKey(msg);
        /// byte[] encrypted_again = encrypter.EncryptWithExistingKey(msg, keyPrivate);
        /// </code></example>
        /// <returns>Encrypted message as a byte array</returns>
        public byte[] EncryptWithExistingKey(byte[] input, byte[] key = null, bool doNotRaiseExceptions = true)
        {
            byte[] retVal = null;
            
            try 
            {
                // Checked inside the try, so a null input goes through the same logging and
                // null-return rule.
                if (input == null)
                    throw new ArgumentNullException("input");

                lock (_lockObject)
                {
                    if (IsHash)
                        retVal = EncryptHash(input);
                    else if (IsSymmetric)
                        retVal = EncryptSymmetricWithExistingKey(input, key);
                    else
                        retVal = EncryptAsymmetricWithExistingKey(input, key);
                }
            }
            catch(Exception ex)
            {
                // With doNotRaiseExceptions true, every failure becomes a null result, including a
                // missing key file or a bad key. If no logger is set, the ?. call skips logging
                // and the error is recorded nowhere.
                if(doNotRaiseExceptions)
                {
                    LoggerSingleton.Log?.Exception(ex);

                    retVal = null;
                }
                else
                {
                    // throw; rethrows with the original stack trace kept.
                    throw;
                }
            }

            return retVal;
        }

        #endregion Encrypt

        #region Decrypt

        /// <summary>
        /// Decrypts and previously encrypted data
        /// </summary>
        /// <param name="input">The encrypted data that is to be decrypted</param>
        /// <remarks>The private key is read from the private key file.</remarks>
        /// <returns>Decrypted data</returns>
        public byte[] Decrypt(byte[] input)
        {
            return this.Decrypt(input, null);
        }

        /// <summary>
        /// Decrypts and previously encrypted data
        /// </summary>
        /// <param name="input">The encrypted data that is to be decrypted</param>
        /// <param name="keyPrivate">The private key used for decryption</param>
        /// <returns>Decrypted data</returns>
        public byte[] Decrypt(byte[] input, byte[] keyPrivate)
        {
            byte[] retVal = null;

            lock (_lockObject)
            {
                // Hashes are one-way, so decryption throws for every hash choice.
                if (IsHash)
                    throw new EncryptUtilityException(string.Format(
                        CultureInfo.InvariantCulture,
                        "Hash algorithms like '{0}' cannot do decryption!",
                        _choiceString));
                else if (IsSymmetric)
                    retVal = DecryptSymmetric(input, keyPrivate);
                else
                    retVal = DecryptAsymmetric(input, keyPrivate);
            }

            return retVal;
        }

        /// <summary>
        /// Decrypts a previously encrypted file
        /// </summary>
        /// <param name="inputFile">The name of the file to be decrypted</param>
        /// <remarks>The private key is read from the private key file.</remarks>
        /// <returns>Decrypted data</returns>
        public byte[] DecryptFile(string inputFile)
        {
            return this.DecryptFile(inputFile, null);
        }

        /// <summary>
        /// Decrypts a previously encrypted file
        /// </summary>
        /// <param name="inputFile">The name of the file to be decrypted</param>
        /// <param name="keyPrivate">The private key used for decryption</param>
        /// <returns>Decrypted data</returns>
        public byte[] DecryptFile(string inputFile, byte[] keyPrivate)
        {
            return this.Decrypt(File.ReadAllBytes(inputFile), keyPrivate);
        }

        /// <summary>
        /// Decrypts a previously encrypted file
        /// </summary>
        /// <param name="inputFile">The name of the file to be decrypted</param>
        /// <remarks>The private key is read from the private key file.</remarks>
        /// <returns>Decrypted file as a string</returns>
        public string DecryptFileString(string inputFile)
        {
            return this.DecryptFileString(inputFile, null);
        }

        /// <summary>
        /// Decrypts a previously encrypted file
        /// </summary>
        /// <param name="inputFile">The name of the file to be decrypted</param>
        /// <param name="keyPrivate">The private key used for decryption</param>
        /// <returns>Decrypted file as a string</returns>
        public string DecryptFileString(string inputFile, byte[] keyPrivate)
        {
            // The same UTF-8 rule as DecryptString applies to the file contents.
            return Encoding.UTF8.GetString(this.DecryptFile(inputFile, keyPrivate));
        }

        /// <summary>
        /// Decrypts and previously encrypted data
        /// </summary>
        /// <param name="input">The encrypted data that is to be decrypted</param>
        /// <remarks>The private key is read from the private key file.</remarks>
        /// <returns>Decrypted data as a string</returns>
        public string DecryptString(byte[] input)
        {
            return this.DecryptString(input, null);
        }

        /// <summary>
        /// Decrypts and previously encrypted data
        /// </summary>
        /// <param name="input">The encrypted data that is to be decrypted</param>
        /// <param name="keyPrivate">The private key used for decryption</param>
        /// <returns>Decrypted data as a string</returns>
        public string DecryptString(byte[] input, byte[] keyPrivate)
        {
            // Decoding assumes the plaintext was UTF-8; invalid byte sequences become U+FFFD
            // rather than throwing.
            return Encoding.UTF8.GetString(this.Decrypt(input, keyPrivate));
        }

        #endregion Decrypt

        #region Others

        /// <summary>
        /// Releases the algorithm objects that were created during the use of this class.
        /// </summary>
        /// <param name="disposing">
        /// Whether or not it is safe to release managed objects. If you are calling Dispose from a
        /// destructor, code that releases managed objects shouldn't run, so the value here would be
        /// set to "false".
        /// </param>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // If disposing equals true, release all managed resources.

                    _algAsymmetric = null;
                    // Once the algorithm references are dropped, any later Encrypt or Decrypt on
                    // this object reaches a null field and throws NullReferenceException.
                    _algHash = null;
                    _algSymmetric = null;
                }
            }

            // Setting the flag outside the check makes repeated Dispose calls harmless.
            _isDisposed = true;
        }

        /// <summary>
        /// Call this function to set the current encryption 'choice' to another encryption algorithm
        /// </summary>
        /// <param name="choice">The choice of hash algorithm to use when encrypting</param>
        protected void SetEncryptionChoice(Choice choice)
        {
            lock (_lockObject)
            {
                // set internal variables
                _choice = choice;
                // A Choice cast from an int outside 0 to 10 throws IndexOutOfRangeException here.
                // The current size is then re-validated for the new algorithm. For example,
                // switching from Rijndael at 256 bits gives 128 for RC2 and 192 for TripleDES.
                _choiceString = EncryptionChoices[(int)_choice];

                // set key size (which will set key file) with current key size
                SetKeySize(_keySize);
            }
        }

        /// <summary>
        /// Sets the current key size to use for encryption. 
        /// </summary>
        /// <param name="keySize">Key size</param>
        protected void SetKeySize(int keySize)
        {
            // Whether an HMAC is used depends on _keyHmac at the moment of this call.
            bool isUsingHmac = (_keyHmac != null);

            lock (_lockObject)
            {
                // Each algorithm validates the argument below, and out-of-range values fall back
                // to a default rather than throwing. For hash choices the argument is ignored and
                // the size becomes the digest length.
                _keySize = 0;

                // a little bit of logic to set hash algorithms
                switch (_choice)
                {
                    // The sizes come from the algorithm: MD5 gives 128, SHA1 160, SHA256 256,
                    // SHA384 384 and SHA512 512 bits. The HMAC variants report the same sizes.
                    case Choice.HashMD5:
                        if (!isUsingHmac)
                            _algHash = MD5.Create();
                        else
                            _algHash = new HMACMD5(_keyHmac);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;

                        break;

                    case Choice.HashRIPEMD160:

                        // .NET has no RIPEMD-160 on Linux, so BouncyCastle's digest (or its HMAC) serves
                        _algHash = new RipeMD160Hash(isUsingHmac ? _keyHmac : null);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA1:

                        if (!isUsingHmac)
                            _algHash = SHA1.Create();
                        else
                            _algHash = new HMACSHA1(_keyHmac);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA256:

                        if (!isUsingHmac)
                            _algHash = SHA256.Create();
                        else
                            _algHash = new HMACSHA256(_keyHmac);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA384:

                        if (!isUsingHmac)
                            _algHash = SHA384.Create();
                        else
                            _algHash = new HMACSHA384(_keyHmac);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;
                        break;

                    case Choice.HashSHA512:

                        if (!isUsingHmac)
                            _algHash = SHA512.Create();
                        else
                            _algHash = new HMACSHA512(_keyHmac);

                        // output key size based on number of bytes returned by hash algorithm
                        _keySize = _algHash.HashSize;
                        break;
                    
                    // a little bit of logic to set asymmetric algorithms
                    case Choice.AsymmetricRSA:

                        // RSA accepts key sizes from 2048 to 16384 bits in multiples of 512,
                        // anything else falls back to 2048
                        if(2048 <= keySize && 16384 >= keySize && keySize % 512 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 2048;

                        // A new RSA object, and with it a new key pair of this size, replaces the
                        // previous one, so any key imported with FromXmlString is discarded.
                        // Example: the constructors without a key size start from the field value
                        // 256, which is out of range, so RSA ends up at 2048.
                        _algAsymmetric = RSA.Create(_keySize);

                        // Names are filled in only while still null (or, for the private key, a
                        // default symmetric name), so names set through KeyFilePrivate and
                        // KeyFilePublic survive a change of key size or choice.
                        if (_keyFilePrivate == null || _keyFilePrivate == DefaultKeyFileSymmetricDES || _keyFilePrivate == DefaultKeyFileSymmetricRC2 ||
                            _keyFilePrivate == DefaultKeyFileSymmetricRijndael || _keyFilePrivate == DefaultKeyFileSymmetricTripleDES)
                            _keyFilePrivate = DefaultKeyFilePrivateAsymmetricRSA;

                        if (_keyFilePublic == null)
                            _keyFilePublic = DefaultKeyFilePublicAsymmetricRSA;

                        break;

                    // a little bit of logic to set symmetric algorithms
                    case Choice.SymmetricDES:
                        // DES has a fixed 64-bit key, so the argument is ignored.
                        _keySize = 64;
                        _algSymmetric = DES.Create();
                        break;

                    case Choice.SymmetricRC2:

                        // RC2 has a single valid value for its key size, 40 through 128, rounding by 8, we
                        // default to the maximum value
                        if (40 <= keySize && 128 >= keySize && keySize % 8 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 128;

                        // Examples: 64 is kept, while 100 (not a multiple of 8) and 256 fall back
                        // to 128.
                        _algSymmetric = RC2.Create();
                        _algSymmetric.KeySize = _keySize;
                        break;

                    case Choice.SymmetricRijndael:
                    default:

                        // Rijndael has a valid key size from 128 to 256 bits, by 64, so we round to the 
                        // nearst mulitple of 64, while the default resides at 256 bits
                        if (128 <= keySize && 256 >= keySize && keySize % 64 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 256;

                        // This choice is backed by Aes, whose block is 128 bits, so the IV is 16
                        // bytes. For example, 192 is kept, while 160 or 320 fall back to 256.
                        _algSymmetric = Aes.Create();
                        _algSymmetric.KeySize = _keySize;
                        break;

                    case Choice.SymmetricTripleDES:

                        // Triple-DES has a valid key size from 128 to 192 bits, by 64, so we round to the 
                        // nearst mulitple of 64, while the default resides at 192 bits
                        if (128 <= keySize && 192 >= keySize && keySize % 64 == 0)
                            _keySize = keySize;
                        else
                            _keySize = 192;

                        // For example, 128 is kept and 160 falls back to 192. The 64-bit block
                        // gives an 8-byte IV.
                        _algSymmetric = TripleDES.Create();
                        _algSymmetric.KeySize = _keySize;
                        break;
                }

                // we only want to set default file names if this is 
                // a symmetric algorithm without a key file yet
                if (this.IsSymmetric && _keyFilePrivate == null)
                    this.SetDefaultKeyFiles();
            }
        }

        #endregion Others

        #region Msc Helpers

        /// <summary>
        /// Sets this EncryptUtility object to use the default file names for the key filenames to 
        /// output and read in
        /// </summary>
        public void SetDefaultKeyFiles()
        {
            lock (_lockObject)
            {
                // The public name is cleared first because only RSA uses one. Names set by callers
                // are replaced.
                _keyFilePublic = null;

                switch (_choice)
                {
                    case Choice.HashMD5:
                    case Choice.HashRIPEMD160:
                    case Choice.HashSHA1:
                    case Choice.HashSHA256:
                    case Choice.HashSHA384:
                    case Choice.HashSHA512:
                        _keyFilePrivate = null;
                        break;
                    case Choice.AsymmetricRSA:
                        _keyFilePrivate = DefaultKeyFilePrivateAsymmetricRSA;
                        _keyFilePublic = DefaultKeyFilePublicAsymmetricRSA;
                        break;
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
                }
            }
        }

        /// <summary>
        /// Determines if the algorithm being used is an asymmetric algorithm
        /// </summary>
        public bool IsAsymmetric
        {
            get { return (_choice == Choice.AsymmetricRSA); }
        }

        /// <summary>
        /// Determines if the algorithm being used is a hash algorithm
        /// </summary>
        public bool IsHash
        {
            // Relies on the hash members holding the contiguous values 0 through 5. A new hash
            // choice must sit inside that range, or this test and the dispatch in Encrypt treat it
            // as another kind.
            get { return (_choice >= EncryptUtility.Choice.HashMD5) && (_choice <= EncryptUtility.Choice.HashSHA512); }
        }

        /// <summary>
        /// Determines if the algorithm being used is a symmetric algorithm
        /// </summary>
        public bool IsSymmetric
        {
            // The same range rule applies to the symmetric members, 6 through 9. Encrypt, Decrypt
            // and EncryptWithExistingKey handle anything that is neither hash nor symmetric as
            // RSA.
            get { return (_choice >= EncryptUtility.Choice.SymmetricDES) && (_choice <= EncryptUtility.Choice.SymmetricTripleDES); }
        }

        /// <summary>
        /// Public accessor to edit the type of encryption algorithm used as an 
        /// EncryptUtility.Choice Enum.
        /// </summary>
        public EncryptUtility.Choice EncryptionChoice
        {
            get { return _choice; }
            // Goes through SetEncryptionChoice, so the algorithm object and key size are rebuilt.
            // Assigning the same choice again also creates new objects, which for RSA means a new
            // key pair.
            set { SetEncryptionChoice(value); }
        }

        /// <summary>
        /// Public accessor to edit the type of encryption algorithm used as an 
        /// string name
        /// </summary>
        public string EncryptionChoiceString
        {
            get { return _choiceString; }
            set
            {
                // Checked first because TryGetValue throws ArgumentNullException for a null key,
                // which would give a less specific message.
                if (null == value)
                    throw new ArgumentException("The 'EncryptUtility.EncryptionChoiceString' " +
                                                "property cannot be set to null.");

                EncryptUtility.Choice newChoice;

                // The lookup is exact and case-sensitive, so "SHA256" or " md5" is rejected. The
                // valid names are those GetEncryptChoices returns.
                if (!EncryptUtility.HashEncryptionChoices.TryGetValue(value, out newChoice))
                    throw new ArgumentException(
                        String.Format(CultureInfo.InvariantCulture,
                                      "The 'EncryptUtility.EncryptionChoiceString' " +
                                      "property choice '{0}' is not valid.", value
                            )
                        );

                // allow the utility to assign the string value after it's validated
                SetEncryptionChoice(newChoice);
            }
        }

        /// <summary>
        /// Sets and gets the private key of asymmetric key file
        /// </summary>
        public string KeyFilePrivate
        {
            get { return _keyFilePrivate; }
            // Nothing is checked here. With a null name and OutputKeyFiles on, FileStream throws
            // ArgumentNullException when keys are written.
            set { _keyFilePrivate = value; }
        }

        /// <summary>
        /// Sets and gets the public key of asymmetric key file
        /// </summary>
        public string KeyFilePublic
        {
            get { return _keyFilePublic; }
            set { _keyFilePublic = value; }
        }

        /// <summary>
        /// Gets and sets the key to use in HMAC objects
        /// </summary>
        public byte[] KeyHmac
        {
            get { return _keyHmac; }
            set
            {
                // Compares array references, not contents. Changing bytes in the array already
                // assigned and assigning it again does not rebuild the hash. Setting null returns
                // hash choices to the plain, keyless algorithm.
                if (_keyHmac != value)
                {
                    _keyHmac = value;

                    // A non-hash choice keeps the key and applies it the next time a hash choice
                    // is set.
                    if (this.IsHash)
                        this.SetKeySize(0);
                }
            }
        }

        /// <summary>
        /// Sets the key size used for encryption. Key size varies depending
        /// on algorithm. For example, the Rijndael algorithm accepts key sizes
        /// from 128 to 256 bits in multiples of 64; any other value falls back
        /// to 256.
        /// </summary>
        public int KeySize
        {
            get { return _keySize; }
            // Invalid sizes are not rejected; read KeySize back to see the value actually applied.
            set { SetKeySize(value); }
        }

        /// <summary>
        /// Determines whether this utility object will output key files to the hard drive
        /// containing the keys used in encryption.
        /// </summary>
        public bool OutputKeyFiles
        {
            get { return _outputKeyFiles; }
            // Affects only the writing of generated keys. Key files are still read whenever a null
            // key is passed.
            set { _outputKeyFiles = value; }
        }

        /// <summary>
        /// Validates a string of digits and generates a Luhn Check Digit
        /// </summary>
        /// <param name="payload">A string of digits</param>
        /// <returns>Check digit generated; an exception is thrown if invalid data is found</returns>
        public static byte LuhnCheckDigit(string payload)
        {
            int check_Digit = 0;

            for(int i=0; i < payload.Length; i++)
            {
                int currentNumber = 0;
                int newNumber = 0;

                // 48 to 57 are the characters '0' to '9'. Any character outside the listed ranges
                // throws EncryptUtilityException naming it. A null payload throws
                // NullReferenceException; an empty one gives 0.
                if( (payload[i] >= 48 && payload[i] <= 57) || (payload[i] >= 65 && payload[i] <= 90) || (payload[i] >= 97 && payload[i] <= 122))
                {
                    // Subtracting 48 maps '0' to '9' onto 0 to 9.
                    currentNumber = payload[i] - 48;

                    // The last character and every second one before it, counted from the right, are doubled.
                    if ((payload.Length - 1 - i) % 2 == 0)
                    {
                        // Integer form of summing the digits of the doubled value: 2d below 5 and
                        // 2d - 9 from 5 up. Example: 3 gives 6, and 7 gives 14 - 9 = 5, the same
                        // as 1 + 4.
                        newNumber = 2 * currentNumber - currentNumber /5 *9;
                    }
                    else
                    {
                        newNumber = currentNumber;
                    }
                    check_Digit = check_Digit + newNumber;
                }
                else
                {
                    throw new EncryptUtilityException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid character {0} found", payload[i]));
                }
            }
            // Adding 10 leaves the last digit unchanged. Example for "18": 8 doubled is 16, giving 7,
            // plus 1 gives 8; 8 + 10 = 18, 18 % 10 = 8, and (10 - 8) % 10 = 2.
            check_Digit = Math.Abs(check_Digit) + 10;
            // The outer % 10 turns a would-be 10 into 0, so the result is always 0 to 9 and fits
            // in a byte.
            return (byte)((10 - (check_Digit % 10)) % 10);
        }

        #endregion Msc Helpers

        #region Encrypting Helper Functions

        /// <summary>
        /// Encrypts data using a hash algorithm. At this point the only hash algorithms available are
        /// MD5, RIPEMD160, SHA1, SHA256, SHA384 and SHA512
        /// </summary>
        /// <param name="input">The variable to hash</param>
        /// <returns>Returns hashed string</returns>
        private byte[] EncryptHash(byte[] input)
        {
            // return hash value of input parameter
            return _algHash.ComputeHash(input);
        }

        /// <summary>
        /// Encrypts data using a symmetric algorithm (in other words, an algorithm that uses a 
        /// key to both encrypt AND decrypt. The available symmetric algorithms are: DES, 2RC, 
        /// Rijndael, TripleDES
        /// </summary>
        /// <param name="input">Variable to encrypt</param>
        /// <param name="keyPrivate">
        /// The private key used to encrypt, made of the key followed by the IV.
        /// This key should be stored at all costs because it is the only way to decrypt after encrypting!
        /// </param>
        /// <returns>Returns encrypted string</returns>
        private byte[] EncryptSymmetric(byte[] input, out byte[] keyPrivate)
        {
            byte[] retVal = null;
            FileStream writerPrivateKey = null;

            try
            {
                // try to open file for writing
                if (_outputKeyFiles)
                    writerPrivateKey = new FileStream(_keyFilePrivate, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);

                using (MemoryStream mem = new MemoryStream(input.Length * 2))
                {
                    // generate new IV and Key
                    _algSymmetric.GenerateIV();
                    // A fresh key and IV are made on every call. Each ciphertext can only be
                    // decrypted with the key returned or written by that same call.
                    _algSymmetric.GenerateKey();

                    using (CryptoStream cryptStream = new CryptoStream(mem, _algSymmetric.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // write all of the contents of the 'input' parameter to our crypt stream, flush/close the 
                        // crypt stream and send our encrypted data back as a byte array
                        cryptStream.Write(input, 0, input.Length);
                        cryptStream.FlushFinalBlock();
                        retVal = mem.ToArray();

                        // close encryption stream
                        mem.Close();
                    }

                    // if told to, output key to disk (we have to do this after encrypting so that we have the IV available)
                    if (_outputKeyFiles)
                    {
                        // The file holds the raw key bytes followed directly by the IV, with no
                        // header or separator. Readers split it by the algorithm's KeySize, the
                        // same layout as the keyPrivate output below.
                        writerPrivateKey.Write(_algSymmetric.Key, 0, _algSymmetric.Key.Length);
                        writerPrivateKey.Write(_algSymmetric.IV, 0, _algSymmetric.IV.Length);
                        writerPrivateKey.Close();
                    }

                    // until this point we have only been collecting our key in a byte array
                    // put it in a new byte array and return it to the user
                    keyPrivate = new byte[(_algSymmetric.Key.Length + _algSymmetric.IV.Length)];
                    Array.Copy(_algSymmetric.Key, 0, keyPrivate, 0, _algSymmetric.Key.Length);
                    Array.Copy(_algSymmetric.IV, 0, keyPrivate, _algSymmetric.Key.Length, _algSymmetric.IV.Length);
                }
            }
            finally
            {
                // make sure to close our file streams that are in use
                if (_outputKeyFiles)
                    writerPrivateKey.Dispose();
            }

            return retVal;
        }

        /// <summary>
        /// Encrypts data using an asymmetric algorithm (in other words, an algorithm that uses a 
        /// key to encrypt and another key to decrypt.) At this point the only asymmetric algorithm
        /// that is available is RSA
        /// </summary>
        /// <param name="input">Variable to encrypt</param>
        /// <param name="keyPrivate">
        /// The private key that must be used to decrypt. This key is required for any kind
        /// of decryption that occurs. This key should be stored in a safe place at all costs.
        /// </param>
        /// <param name="keyPublic">
        /// The public key that should be used to encrypt. Without this key you will not be
        /// able to encrypt at all. The key can be sent to any third party application(s), as 
        /// it is only useful for encryption and an attacker will not be able to derive the
        /// private key from the public key, or use the public key to decrypt data.
        /// </param>
        /// <returns>Returns encrypted string</returns>
        private byte[] EncryptAsymmetric(byte[] input, out byte[] keyPrivate, out byte[] keyPublic)
        {
            byte[] encrypted = null;
            byte[] keyPrivateByte = null;
            byte[] keyPublicByte = null;
            string keyString = null;
            string keyPublicString = null;
            FileStream writerPublic = null;
            FileStream writerPrivate = null;
            // The RSA instance and its key pair are made once in SetKeySize and reused. Unlike the
            // symmetric path, every call exports the same key pair until the choice or key size
            // changes or a key is imported.
            RSA rsa = (RSA) _algAsymmetric;

            try
            {
                // try to open files for writing
                if (_outputKeyFiles)
                {
                    // Both files are opened before encrypting, so a locked or unwritable path
                    // fails before any output is produced.
                    writerPublic = new FileStream(_keyFilePublic, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                    writerPrivate = new FileStream(_keyFilePrivate, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                }

                // encrypt
                encrypted = rsa.Encrypt(input, RSAEncryptionPadding.Pkcs1); // the padding DecryptAsymmetric removes

                // save xml key to memory byte array
                keyPrivateByte = Encoding.UTF8.GetBytes(rsa.ToXmlString(true));
                // save xml key to user out variable as well
                keyPublicByte = Encoding.UTF8.GetBytes(rsa.ToXmlString(false));

                // convert memory byte array to string which contains the encrypted data in Base64Format
                keyString = Convert.ToBase64String(keyPrivateByte);
                // The exported keys go through layers: RSA parameters as XML, the XML as UTF-8
                // bytes, those bytes as Base64 text, and that text again as UTF-8 bytes.
                // ToXmlString(true) includes the private parameters; ToXmlString(false) holds only
                // modulus and exponent.
                keyPublicString = Convert.ToBase64String(keyPublicByte);

                // convert Base64 string to byte array for user output (out) variable
                keyPrivate = Encoding.UTF8.GetBytes(keyString);
                // The out keys and the key files hold only Base64 characters. DecryptAsymmetric
                // and EncryptAsymmetricWithExistingKey read them back as text and undo the layers
                // in reverse.
                keyPublic = Encoding.UTF8.GetBytes(keyPublicString);

                // if this utility was configured to output keyfiles, do so
                if (_outputKeyFiles)
                {
                    // Both streams are closed here and disposed again in the finally. FileStream
                    // allows this, since Dispose after Close does nothing.
                    writerPrivate.Write(keyPrivate, 0, keyPrivate.Length);
                    writerPublic.Write(keyPublic, 0, keyPublic.Length);

                    writerPrivate.Close();
                    writerPublic.Close();
                }
            }
            finally
            {
                // make sure to close our file streams that are in use (we don't want open file
                // pointers to our disk)
                if(_outputKeyFiles)
                {
                    writerPrivate.Dispose();
                    writerPublic.Dispose();
                }
            }

            return encrypted;
        }

        /// <summary>
        /// This function is used to perform an encryption using a symmetric algorithm with
        /// an already existing key
        /// </summary>
        /// <param name="input">The byte array to encrypt</param>
        /// <param name="keyPrivate">The key to use when encrypting. If this value is "null" the
        /// key is read from the private key file. If the symmetric algorithm is set to DES then the key length
        /// must be .SymmetricAlgorithm.KeySize / 8 -1 bytes long with the last byte reserved
        /// for the IV. Otherwise the key length should be (SymmetricAlgorithm.KeySize+SymmetricAlgorithm.BlockSize) / 8 bytes
        /// long with the last SymmetricAlgorithm.BlockSize/8 bytes reserved for the IV.
        /// If needed all private keys as the output can be passed back to this function
        /// as the key.</param>
        /// <returns>Returns encrypted information as a byte array</returns>
        private byte[] EncryptSymmetricWithExistingKey(byte[] input, byte[] keyPrivate)
        {
            byte[] retVal = null;
            ICryptoTransform encryptor;
            byte[] keyPrivateReal = keyPrivate;
            byte[] iv, key;
            int ivByteCount;

            // read in private key from file if one was not provided to this function
            if(null == keyPrivateReal)
            {
                try
                {
                    // A null key reads the raw Key-then-IV file written by EncryptSymmetric. Any
                    // read failure, including a null file name, is wrapped with the original as
                    // inner exception.
                    keyPrivateReal = File.ReadAllBytes(_keyFilePrivate);
                }
                catch(Exception ex)
                {
                    throw new EncryptUtilityException("The keyPrivate parameter was null and the private key file could not be read.", ex);
                }
            }

            // build the encryptor from the key and iv provided
            try
            {
                // This uses the same layout and split as DecryptSymmetric: the IV is whatever
                // follows the first KeySize / 8 bytes.
                ivByteCount = keyPrivateReal.Length - _algSymmetric.KeySize / 8;
                iv = new byte[ivByteCount];
                key = new byte[keyPrivateReal.Length - ivByteCount];
                Array.Copy(keyPrivateReal, 0, key, 0, key.Length);
                Array.Copy(keyPrivateReal, key.Length, iv, 0, iv.Length);

                // set iv and key into encryption algorithm
                _algSymmetric.IV = iv;
                _algSymmetric.Key = key;

                // get crypto transform
                encryptor = _algSymmetric.CreateEncryptor();
            }
            catch(Exception ex)
            {
                // The wrapping covers key and IV errors here. Errors while encrypting below pass
                // through unwrapped.
                throw new EncryptUtilityException("The encryptor could not be initialized. The key appears to be invalid.", ex);
            }

            // use memory stream to temporarily store encrypted data
            using (MemoryStream mem = new MemoryStream(input.Length * 2))
            {
                // use crypto stream to turn memory stream into an encrypted stream
                using (CryptoStream cryptStream = new CryptoStream(mem, encryptor, CryptoStreamMode.Write))
                {
                    // write immutable data to memory stream via crypto stream, return immutable byte array
                    cryptStream.Write(input, 0, input.Length);
                    cryptStream.FlushFinalBlock();
                    retVal = mem.ToArray();
    
                    // close encryption stream
                    mem.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// This function is used to perform encryption using an asymmetric algorithm with
        /// an already existing key
        /// </summary>
        /// <param name="input">The byte array to encrypt</param>
        /// <param name="keyPublic">
        /// The key used for encryption. If this key is 'null' then this function reads it
        /// from the public key file.
        /// The key does need to be generated specifically for the encryption algorithm 
        /// used, that is, if the asymetric choice is RSA, the key can only be used for RSA encryption
        /// and no other encryption algorithm will be able to decrypt it.
        /// </param>
        /// <returns>
        /// A byte[] containing the encrypted data
        /// </returns>
        private byte[] EncryptAsymmetricWithExistingKey(byte[] input, byte[] keyPublic)
        {
            string keyString = null;
            RSA rsa = (RSA) _algAsymmetric;

            // read in public key from file if one was not provided to this function
            try
            {
                if (null == keyPublic)
                {
                    try
                    {
                        keyString = File.ReadAllText(_keyFilePublic);
                    }
                    catch (Exception ex)
                    {
                        throw new EncryptUtilityException("The key parameter was null and the public key file could not be read.", ex);
                    }
                }
                else
                    keyString = Encoding.UTF8.GetString(keyPublic);

                // The key arrives as Base64 text in UTF-8 bytes, in the form EncryptAsymmetric
                // produces, and is decoded here to the XML that FromXmlString expects. Any
                // failure, including plain XML or the wrong file, surfaces as
                // EncryptUtilityException with the original as inner exception.
                keyPublic = Convert.FromBase64String(keyString);
                keyString = Encoding.UTF8.GetString(keyPublic);

                // FromXmlString replaces the key held by the shared RSA instance for all later
                // calls on this object, until the choice or key size is set again.
                rsa.FromXmlString(keyString);
            }
            catch (Exception ex)
            {
                throw new EncryptUtilityException("The encryptor could not be initialized. The key appears to be invalid.", ex);
            }

            // no crypto stream for asymmetric algorithms, just encrypt data normally
            return rsa.Encrypt(input, RSAEncryptionPadding.Pkcs1);
        }

        #endregion Encrypting Helper Functions

        #region Decrypting Helper Functions

        /// <summary>
        /// Decrypt an array of immutable bytes that were encrypted using a symmetric algorithm
        /// </summary>
        /// <param name="input">The data to decrypt</param>
        /// <param name="keyPrivate">
        /// The key used to decrypt. If this key is 'null' then this function expects the key to be stored
        /// in a file, the file being set in the member variable _keyFilePrivate.
        /// The key must be in .Net bytearray form, and NOT in base64 form
        /// </param>
        /// <returns>
        /// A byte[] containing the decrypted data
        /// </returns>
        private byte[] DecryptSymmetric(byte[] input, byte[] keyPrivate)
        {
            // Starts at -1 so the loop body runs at least once.
            int currentPosition = -1;
            List<byte> output = new List<byte>();
            // The read buffer is sized from the input only; the loop below collects output of any
            // length.
            byte[] data = new byte[input.Length * 2];
            // A null key reads the key file as raw bytes in the Key-then-IV layout
            // EncryptSymmetric writes. Unlike the asymmetric path, there is no Base64 layer here.
            byte[] key = keyPrivate ?? File.ReadAllBytes(_keyFilePrivate);
            // This is the same split as in encryption. Example for DES: 16 bytes give 16 - 8 = 8
            // IV bytes and an 8-byte key.
            int ivByteCount = key.Length - _algSymmetric.KeySize / 8;
            byte[] iv = new byte[ivByteCount];
            byte[] key2 = new byte[key.Length - ivByteCount];
            Array.Copy(key, 0, key2, 0, key2.Length);
            Array.Copy(key, key2.Length, iv, 0, iv.Length);

            // set iv and key into encryption algorithm
            _algSymmetric.IV = iv;
            _algSymmetric.Key = key2;

            using (MemoryStream mem = new MemoryStream(input))
            {
                using (CryptoStream cryptStream = new CryptoStream(mem, _algSymmetric.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // Stops on the first zero-byte read. A wrong key or truncated input usually
                    // shows up as CryptographicException when the final block's padding is
                    // checked, not as wrong output.
                    while (currentPosition != 0)
                    {
                        currentPosition = cryptStream.ReadCompat(data, 0, data.Length);

                        if (currentPosition == 0)
                            break;

                        // Take copies only the bytes filled by this read, since the rest of the
                        // buffer still holds data from an earlier pass.
                        output.AddRange(data.Take(currentPosition));
                    }

                    // close memory stream
                    mem.Close();
                }
            }

            return output.ToArray();
        }

        /// <summary>
        /// Decrypt an array of immutable bytes that were encrypted using an asymmetric algorithm
        /// </summary>
        /// <param name="input">The data to decrypt</param>
        /// <param name="keyPrivate">
        /// The key used to decrypt. If this key is 'null' then this function expects the key to be stored
        /// in a file, the file being set in the member variable _keyFilePrivate.
        /// The key is expected in the base64 form produced when encrypting.
        /// </param>
        /// <returns>
        /// A byte[] containing the decrypted data
        /// </returns>
        private byte[] DecryptAsymmetric(byte[] input, byte[] keyPrivate)
        {
            string keyString = null;
            
            if (keyPrivate == null)
                keyString = File.ReadAllText(_keyFilePrivate);
            else
                keyString = Encoding.UTF8.GetString(keyPrivate);

            // Reverses the key encoding of EncryptAsymmetric: UTF-8 bytes to Base64 text, then
            // Base64 to UTF-8 XML. The key file is read as text and must hold that Base64 string.
            keyPrivate = Convert.FromBase64String(keyString);
            keyString = Encoding.UTF8.GetString(keyPrivate);

            RSA rsa = (RSA) _algAsymmetric;
            // The key must carry the private parameters. A public-only key imports, but the
            // Decrypt below then throws CryptographicException.
            rsa.FromXmlString(keyString);

            // Uses the same padding as EncryptAsymmetricWithExistingKey, so data from that method
            // decrypts here with the matching private key.
            return rsa.Decrypt(input, RSAEncryptionPadding.Pkcs1);
        }

        #endregion Decrypting Helper Functions

        /// <summary>
        /// RIPEMD-160 (or HMAC-RIPEMD160 when a key is given) of BouncyCastle as a HashAlgorithm
        /// </summary>
        private sealed class RipeMD160Hash : HashAlgorithm
        {
            private readonly Org.BouncyCastle.Crypto.IDigest _digest = new Org.BouncyCastle.Crypto.Digests.RipeMD160Digest();
            private readonly Org.BouncyCastle.Crypto.Macs.HMac _hmac;

            public RipeMD160Hash(byte[] keyHmac)
            {
                HashSizeValue = 160;
                if (keyHmac != null)
                {
                    _hmac = new Org.BouncyCastle.Crypto.Macs.HMac(_digest);
                    _hmac.Init(new Org.BouncyCastle.Crypto.Parameters.KeyParameter(keyHmac));
                }
            }

            public override void Initialize()
            {
                if (_hmac != null) _hmac.Reset(); else _digest.Reset();
            }

            protected override void HashCore(byte[] array, int ibStart, int cbSize)
            {
                if (_hmac != null) _hmac.BlockUpdate(array, ibStart, cbSize); else _digest.BlockUpdate(array, ibStart, cbSize);
            }

            protected override byte[] HashFinal()
            {
                byte[] hash = new byte[HashSizeValue / 8];
                if (_hmac != null) _hmac.DoFinal(hash, 0); else _digest.DoFinal(hash, 0);
                return hash;
            }
        }

    }
}
