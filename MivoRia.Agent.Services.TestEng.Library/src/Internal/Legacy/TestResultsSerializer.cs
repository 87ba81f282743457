/*
 * Serializes lists of test-result and test-info pairs to bytes through the binary-streams JSON
 * base serializer, using UTF-8 for JSON bodies. The explicit interface methods reject null or
 * empty lists, then delegate to the base Serialize and Deserialize. ConvertToObject, the override
 * used to build a pair from a JSON body, always throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using MivoRia.Agent.Services.Messages.Serializers.Json.Specialized;
using MivoRia.Agent.Monitor.Domain.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    internal class TestResultsSerializer : BinaryStreamsJsonSerializer<Tuple<ITestResults, TestInfo>>, 
        ITestResultsSerializer
    {
        /// <summary>
        /// Passed to the base constructor as the encoding for the JSON bodies.
        /// </summary>
        protected const string DefaultEncoding = "utf-8";

        public TestResultsSerializer(IBinaryStreamsJsonConverterFactory binaryStreamsJsonConverterFactory,
            IList<JsonConverter> converters)
            :
            base(binaryStreamsJsonConverterFactory: binaryStreamsJsonConverterFactory,
                converters: converters, jsonBodyEncoding: DefaultEncoding)
        {
        }

        IReadOnlyList<Tuple<ITestResults, TestInfo>> ITestResultsSerializer.Deserialize(IReadOnlyList<byte> resultsTuplesBytes)
        {
            if (resultsTuplesBytes == null) throw new ArgumentNullException(paramName: nameof(resultsTuplesBytes));
            // An empty byte list is an ArgumentException rather than an empty result, so zero
            // bytes never reach the base Deserialize.
            if (!resultsTuplesBytes.Any())
                throw new ArgumentException(message: "Cannot be an empty collection",
                    paramName: nameof(resultsTuplesBytes));

            var deserialized = base.Deserialize(resultsTuplesBytes);

            return deserialized;
        }

        IReadOnlyList<byte> ITestResultsSerializer.Serialize(IReadOnlyList<Tuple<ITestResults, TestInfo>> resultsTuples)
        {
            if (resultsTuples == null) throw new ArgumentNullException(paramName: nameof(resultsTuples));
            // As with deserializing, an empty list throws instead of producing an empty byte
            // output.
            if (!resultsTuples.Any()) throw new ArgumentException(message: "Cannot be an empty collection", paramName: nameof(resultsTuples));

            var serialized = base.Serialize(resultsTuples);

            return serialized;
        }

        protected override Tuple<ITestResults, TestInfo> ConvertToObject(JsonSerializer serializer, JObject jBodyObject)
        {
            Tuple<ITestResults, TestInfo> resultTuple = null;
            // resultTuple starts as null and is passed by reference, but the helper throws before
            // assigning it, so this method never returns normally.
            InternalConvertToObject(serializer, jBodyObject: jBodyObject, resultTuple: ref resultTuple);

            return resultTuple;
        }

        void InternalConvertToObject(JsonSerializer serializer, JObject jBodyObject,
            ref Tuple<ITestResults, TestInfo> resultTuple)
        {
            throw new NotImplementedException(message: "Deserialization not supported on this platform");
        }
    }
}
