/*
 * Produces JSON text describing global variables for logging. Each value is replaced by a
 * lowercase hex SHA-256 digest. Keys and change timestamps are written as they are, and the output
 * records the algorithm name. Null or empty input yields "{}".
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library.Utility
{
    public static class LoggingUtilities
    {
        private const string EmptyDictionaryRepresentation = "{}";

        /// <summary>
        /// Pairs the algorithm factory with its name, "SHA256", so the JSON hash field always
        /// matches the digest used.
        /// </summary>
        private static readonly Tuple<Func<HashAlgorithm>, string> HashInfo = Tuple.Create<Func<HashAlgorithm>, string>(SHA256.Create, HashAlgorithmName.SHA256.Name);

        public static string SerializedDivisionGlobalVariableData(Dictionary<int, DivisionGlobalVariableData> dictionary)
        {
            // Null or empty input returns "{}" rather than an empty JSON array.
            if (dictionary == null || dictionary.Count == 0)
            {
                return EmptyDictionaryRepresentation;
            }

            var (algorithmFactory, hashName) = HashInfo;
            var divisions = new List<dynamic>();

            // One hash instance serves every value in the call. The ToList inside the using block
            // forces the lazy Select to run before the algorithm is disposed.
            using (var algorithm = algorithmFactory())
            {
                divisions = dictionary.Select(divisionIdGlobalVariableData => new
                {
                    divisionId = divisionIdGlobalVariableData.Key,
                    hash = hashName,
                    gloabalVariables = divisionIdGlobalVariableData.Value.Data.Values.Select(globalVariableData =>
                        SerializeGlobalVariableData(algorithm, globalVariableData)).ToList()
                }).ToList<dynamic>();
            }

            return JsonConvert.SerializeObject(divisions);
        }

        public static string SerializedGlobalVariableData(IEnumerable<GlobalVariableData> globalVariables)
        {
            if (globalVariables == null)
            {
                return EmptyDictionaryRepresentation;
            }

            var algorithmFactory = HashInfo.Item1;
            using (var algorithm = algorithmFactory())
            {
                // ToList is needed here too: the values must be hashed while the algorithm is
                // still alive.
                var variables = globalVariables.Select(globalVariable => SerializeGlobalVariableData(algorithm, globalVariable)).ToList();
                // A non-null but empty sequence also yields "{}" rather than an object holding an
                // empty list.
                if (variables.Count == 0)
                {
                    return EmptyDictionaryRepresentation;
                }

                var hashName = HashInfo.Item2;
                var serializableGlobalVariable = new
                {
                    hash = hashName,
                    gloabalVariables = variables
                };
                return JsonConvert.SerializeObject(serializableGlobalVariable);
            }
        }

        private static dynamic SerializeGlobalVariableData(HashAlgorithm algorithm, GlobalVariableData globalVariable)
        {
            var serializableGlobalVariable = new
            {
                key = globalVariable.KeyName,
                value = HashValue(algorithm, globalVariable.Value),
                timestamp = globalVariable.ChangeDateUtc
            };
            return serializableGlobalVariable;
        }

        private static string HashValue(HashAlgorithm algorithm, string value)
        {
            // Null or empty values become an empty string, not the digest of an empty input.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var hashedGlobalVariableValue = string.Empty;
            // The value is hashed as UTF-8 bytes, and the 32-byte digest becomes 64 hex
            // characters.
            var bytes = algorithm.ComputeHash(Encoding.UTF8.GetBytes(value));
            foreach (var b in bytes)
            {
                // "x2" writes each byte as two lowercase hex digits. For example, byte 10 becomes
                // "0a".
                hashedGlobalVariableValue += b.ToString("x2");
            }

            return hashedGlobalVariableValue;
        }
    }
}
