/*
 * Builds and reads encrypted, time-limited tokens: a payload object is serialized to bytes,
 * prefixed with an eight-byte timestamp, encrypted with a symmetric cipher whose key and IV both
 * come from a shared secret, then Base64-encoded. GenerateSNAPISvcToken writes the lifetime into
 * the payload before encrypting. DecodeAndVerify repeats the same key derivation, decrypts, and
 * rejects the token once more seconds have passed since the stamp than that lifetime. AgentInfo is
 * one payload type and converts itself to and from JSON bytes. Both ends must agree on secret, key
 * length and cipher type, since the token records none of them.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

// ReSharper disable once CheckNamespace
namespace MivoRia.Common.Shared.Core.Utility
{
    /// <summary>
    /// Only DataMember properties travel in the JSON, so a new property needs that attribute to
    /// survive a round trip.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class AgentInfo: ICanConvToFromByteArray
    {
        [System.Runtime.Serialization.DataMember]
        public string MachineName { get; set; }
        [System.Runtime.Serialization.DataMember]
        public ACL AccessControl { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int Lifetime { get; set; }
        [System.Runtime.Serialization.DataMember]
        public byte[] Salt { get; set; }

        /// <summary>
        /// The serializer builds a new object instead of filling this one, so each property is
        /// copied across; a property added later must also be copied here or it is lost.
        /// </summary>
        public void FromByteArray(byte[] arr)
        {
            using (var memoryStream = new MemoryStream(arr))
            {
                var ser = new DataContractJsonSerializer(typeof(AgentInfo));
                var responseObject = (AgentInfo)ser.ReadObject(memoryStream);
                MachineName = responseObject.MachineName;
                AccessControl = responseObject.AccessControl;
                Lifetime = responseObject.Lifetime;
                Salt = responseObject.Salt;
            }
        }

        public byte[] ToByteArray()
        {
            var ser = new DataContractJsonSerializer(typeof(AgentInfo));
            using (var ms = new MemoryStream())
            {
                ser.WriteObject(ms, this);
                var jsonBytes = ms.ToArray();
                return jsonBytes;
            }
        }
    }
    
    /// <summary>
    /// The payload type must supply Lifetime, byte conversion and a parameterless constructor for
    /// decoding; a fresh cipher of type Algo is created on each call.
    /// </summary>
    public static class TokenUtility<T, Algo>
        where T : ICanConvToFromByteArray, new()
        where Algo : SymmetricAlgorithm, new()
    {
        // ReSharper disable once InconsistentNaming
        private const int Iterations = 13000;

        // NB: we do not use the shared secret as the actual key. we derive one off of this shared secret
        public static readonly string DefaultSharedSecret = Encoding.UTF8.GetString(new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00});

        /// <summary>
        /// Returns whatever func makes of the live cipher and the Base64 ciphertext; func runs
        /// before the cipher is disposed. The caller's data object has its Lifetime overwritten.
        /// </summary>
        public static string GenerateSNAPISvcToken(T data, string sharedSecret, DateTime stamp, int keyLen, Func<Algo, string, string> func, int lifetime)
        {
            if (data == null || sharedSecret == null || func == null)
            {
                throw new ArgumentNullException();
            }

            // Rejecting the default DateTime stops a token from carrying an unset stamp, which
            // would make it expire at once.
            if (keyLen <= 0 || lifetime <= 0 || stamp == default(DateTime))
            {
                throw new ArgumentException("invalid argument(s)");
            }

            using (var aes = new Algo())
            {
                // Padding and mode must match DecodeAndVerify exactly.
                aes.Padding = PaddingMode.ISO10126;
                aes.Mode = CipherMode.CBC;
                aes.KeySize = keyLen;

#pragma warning disable SCS0034 // Disable checking of weak salt value for key derivation warning because we need to use the same salt across all processes
                // The salt is the secret plus a fixed suffix, so every process holding the same
                // secret derives the same key without exchanging anything.
                var salt = Encoding.UTF8.GetBytes(sharedSecret + "padding");
#pragma warning restore SCS0034 // Disable checking of weak salt value for key derivation warning because we need to use the same salt across all processes
                using (var rfc = new Rfc2898DeriveBytes(sharedSecret, salt, Iterations))
                {
                    // Key and IV come from one derivation stream in order: with keyLen 256 and
                    // 128-bit blocks, the first 32 bytes become the key and the next 16 the IV, so
                    // the decoder must take them in this order.
                    aes.Key = rfc.GetBytes(keyLen / 8);
                    aes.IV = rfc.GetBytes(aes.BlockSize / 8);
                }

                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // The first eight plaintext bytes are the stamp in ToBinary form; the
                        // decoder reads exactly eight before the payload.
                        var bytes = BitConverter.GetBytes(stamp.ToBinary());
                        cs.Write(bytes, 0, bytes.Length);

                        data.Lifetime = lifetime;
                        var v = data.ToByteArray();
                        cs.Write(v, 0, v.Length);
                        // Writes the final padded block; without it ms would lack the last block
                        // and decryption would fail.
                        cs.FlushFinalBlock();
                        
                        var encrypted = ms.ToArray();
                        var encoded = Convert.ToBase64String(encrypted);

                        return func.Invoke(aes, encoded);
                    }
                }
            }
        }

        /// <summary>
        /// Returns (true, empty, payload) on success, (false, "Token Expired", default) when stale,
        /// or (false, exception message, default) when any step in the try fails. payload must be
        /// the Base64 text itself, so any wrapping func added must be removed first.
        /// </summary>
        public static Tuple<bool, string, T> DecodeAndVerify(string payload, string sharedSecret, int keyLen)
        {
            if (payload == null || sharedSecret == null)
            {
                throw new ArgumentNullException();
            }

            if (keyLen <= 0)
            {
                throw new ArgumentException("invalid arguments passed in");
            }

            var errorText = string.Empty;

            try
            {
                var encryptedBytes = Convert.FromBase64String(payload);
                byte[] decryptedBytes = null;

                using (var aes = new Algo())
                {
                    aes.Padding = PaddingMode.ISO10126;
                    aes.Mode = CipherMode.CBC;
                    aes.KeySize = keyLen;

#pragma warning disable SCS0034 // Disable checking of weak salt value for key derivation warning because we need to use the same salt across all processes
                    var salt = Encoding.UTF8.GetBytes(sharedSecret + "padding");
#pragma warning restore SCS0034 // Disable checking of weak salt value for key derivation warning because we need to use the same salt across all processes
                    using (var rfc = new Rfc2898DeriveBytes(sharedSecret, salt, Iterations))
                    {
                        aes.Key = rfc.GetBytes(keyLen / 8);
                        aes.IV = rfc.GetBytes(aes.BlockSize / 8);
                    }

                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                            cs.FlushFinalBlock();

                            decryptedBytes = ms.ToArray();
                            // This is the plaintext length with padding removed; the payload is
                            // everything past the eight-byte stamp, and a shorter plaintext makes
                            // ReadInt64 throw.
                            var length = (int) ms.Length;
                            ms.Position = 0;

                            using (var dBr = new BinaryReader(ms))
                            {
                                // bytes 0-7 -> long value of date time
                                var lDT = dBr.ReadInt64();
                                var utcTime = DateTime.FromBinary(lDT);
                                // Subtraction ignores DateTimeKind, so elapsed is correct only
                                // when the generator passed a UTC stamp.
                                var elapsed = DateTime.UtcNow - utcTime;

                                // remaining bytes: json serialized data
                                var remBytes = dBr.ReadBytes(length - 8);

                                var payloadObj = new T();
                                payloadObj.FromByteArray(remBytes);

                                var PayloadLifetime = payloadObj.Lifetime;
                                // The comparison is strict: with Lifetime 300, a token stamped
                                // 10:00:00 is still valid at 10:05:00 and expired at 10:05:01.
                                if (elapsed.TotalSeconds > PayloadLifetime)
                                {
                                    return Tuple.Create(false, "Token Expired", default(T));
                                }
                                return Tuple.Create(true, string.Empty, payloadObj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a false result instead of propagating, so callers must check
                // the flag.
                errorText = ex.Message;
            }

            return Tuple.Create(false, errorText, default(T));
        }
    }
}
