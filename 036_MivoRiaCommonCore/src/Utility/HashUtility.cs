namespace MivoRia.Common.Core.Utility
{
    public static class HashUtility
    {
        /// <summary>
        /// Hash functions
        /// 
        /// The first five algorithms seem to work reasonably well for randomly distributed strings, but
        /// some have common seeds. Testing against our four types of strings, the DJB2 hash function appears to
        /// work best.
        /// </summary>
        /// <remarks>
        /// Tested against random strings, random long Uris, random short Uris and test data I created
        /// that has the strings in an incremental series of 32 character string and 132 character long
        /// string, with no control characters and every character is a-z or 0-9.
        /// </remarks>
        /// <param name="key">The string to create the hash from</param>
        /// <returns>An unsigned 32 bit hash</returns>
        public static uint DJB2(string key) {
            // Null and empty keys both return 0, not the seed 5381.
            uint hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                hash = 5381;
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    // This is hash * 33 + c. Arithmetic wraps modulo 2^32 unless the project
                    // enables checked arithmetic.
                    hash = ((hash << 5) + hash) + key[i];
                }
            }
            return hash;
        }


        public static ulong DJB2_64(string key)
        {
            ulong hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                // Same seed and step as DJB2, so results agree with the 32-bit version until the
                // 32-bit value first wraps.
                hash = 5381;
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    hash = ((hash << 5) + hash) + key[i];
                }
            }
            return hash;
        }

        /// <summary>
        /// Hash functions
        /// 
        /// The first five algorithms seem to work reasonably well for randomly distributed strings, but
        /// some have common seeds. Testing against our four types of strings, the DJB2 hash function appears to
        /// work best.
        /// </summary>
        /// <remarks>
        /// Tested against random strings, random long Uris, random short Uris and test data I created
        /// that has the strings in an incremental series of 32 character string and 132 character long
        /// string, with no control characters and every character is a-z or 0-9.
        /// </remarks>
        /// <param name="key">The string to create the hash from</param>
        /// <returns>An unsigned 32 bit hash</returns>
        public static uint SDBM(string key) {
            uint hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    // This is hash * 65599 + c written as shifts, with no seed; a key of all '\0'
                    // characters hashes to 0.
                    hash = ((uint)key[i]) + (hash << 6) + (hash << 16) - hash;
                }
            }
            return hash;
        }

        public static ulong SDBM_64(string key)
        {
            ulong hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    // The 64-bit shifts keep high bits the 32-bit version discards, so results
                    // differ once values exceed 32 bits.
                    hash = ((uint)key[i]) + (hash << 6) + (hash << 16) - hash;
                }
            }
            return hash;
        }

        /// <summary>
        /// Hash functions
        /// 
        /// The first five algorithms seem to work reasonably well for randomly distributed strings, but
        /// some have common seeds. Testing against our four types of strings, the DJB2 hash function appears to
        /// work best.
        /// </summary>
        /// <remarks>
        /// Tested against random strings, random long Uris, random short Uris and test data I created
        /// that has the strings in an incremental series of 32 character string and 132 character long
        /// string, with no control characters and every character is a-z or 0-9.
        /// </remarks>
        /// <remarks>
        /// Jenkins hash function requires unsigned ints
        /// </remarks>
        /// <param name="key">The string to create the hash from</param>
        /// <returns>An unsigned 32 bit hash</returns>
        public static uint Jenkins(string key) {
            uint hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    // Per-character add, shift and xor, followed by a final avalanche after the
                    // loop.
                    hash += key[i];
                    hash += hash << 10;
                    hash ^= hash >> 6;
                }
                // The final mixing spreads the last characters' bits across the whole word.
                hash += hash << 3;
                hash ^= hash >> 11;
                hash += hash << 15;
            }
            return hash;
        }

        public static ulong Jenkins64(string key)
        {
            ulong hash = 0;

            if (!string.IsNullOrEmpty( key )) {
                for (int i = 0, iLength = key.Length; i < iLength; ++i) {
                    hash += key[i];
                    hash += hash << 10;
                    hash ^= hash >> 6;
                }
                // On 64 bits the right shifts pull in high bits, so the result differs from
                // Jenkins even for short keys.
                hash += hash << 3;
                hash ^= hash >> 11;
                hash += hash << 15;
            }
            return hash;
        }
    }
}
