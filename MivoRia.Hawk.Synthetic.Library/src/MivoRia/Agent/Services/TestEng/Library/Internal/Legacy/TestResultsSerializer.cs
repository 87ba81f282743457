/*
 * Serializes and deserializes lists of test-result and test-info pairs through
 * BinaryStreamsJsonSerializer. The base is configured with UTF-8, a fixed converter list and a
 * factory for its binary-stream converter. The interface methods reject null or empty lists before
 * handing off to the inherited Serialize and Deserialize. ConvertToObject materializes each body
 * as a tuple of SerializableTestResults and TestInfo, then rewraps it with an ITestResults-typed
 * first item.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using MivoRia.Agent.Services.Messages.Serializers.Json.Specialized;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    internal class TestResultsSerializer : BinaryStreamsJsonSerializer<Tuple<ITestResults, TestInfo>>, ITestResultsSerializer
    {
        /// <summary>
        /// Built once, thread-safely because of the Lazy's true flag, and shared by every instance;
        /// StringObjectDictionaryJsonConverter lets dictionary values keep their runtime types.
        /// </summary>
        private static readonly Lazy<IList<JsonConverter>> TestEngSerializerConverters = new Lazy<IList<JsonConverter>>(() =>
        {
            return new List<JsonConverter>
                   {
                       new EncodedDataBufferJsonConverter(),
                       new HttpMethodJsonConverter(),
                       new IPAddressJsonConverter(),
                       new RegexJsonConverter(),
                       new StringObjectDictionaryJsonConverter()
                   };
        }, true);

        /// <summary>
        /// The concrete type to deserialize into, because ITestResults is an interface;
        /// SerializableTestResults must convert to ITestResults, as the Tuple.Create call below
        /// requires.
        /// </summary>
        private static readonly Type DestinationType = typeof(Tuple<SerializableTestResults, TestInfo>);

        /// <summary>
        /// Web name passed to Encoding.GetEncoding by the base constructor.
        /// </summary>
        protected const string DefaultEncoding = "utf-8";

        /// <summary>
        /// __Factory is a static auto-property, so it is already initialized when this base call
        /// reads it.
        /// </summary>
        public TestResultsSerializer() : base(__Factory, TestEngSerializerConverters.Value, DefaultEncoding)
        {
        }

        /// <summary>
        /// Explicit interface implementation, so only calls through ITestResultsSerializer get the
        /// null and empty checks; the class's own inherited Deserialize skips them.
        /// </summary>
        IReadOnlyList<Tuple<ITestResults, TestInfo>> ITestResultsSerializer.Deserialize(IReadOnlyList<byte> resultsTuplesBytes)
        {
            if (resultsTuplesBytes == null)
            {
                throw new ArgumentNullException(nameof(resultsTuplesBytes));
            }
            if (!resultsTuplesBytes.Any())
            {
                throw new ArgumentException("Cannot be an empty collection", nameof(resultsTuplesBytes));
            }

            return Deserialize(resultsTuplesBytes);
        }

        IReadOnlyList<byte> ITestResultsSerializer.Serialize(IReadOnlyList<Tuple<ITestResults, TestInfo>> resultsTuples)
        {
            if (resultsTuples == null)
            {
                throw new ArgumentNullException(nameof(resultsTuples));
            }
            if (!resultsTuples.Any())
            {
                throw new ArgumentException("Cannot be an empty collection", nameof(resultsTuples));
            }

            return Serialize(resultsTuples);
        }

        protected override Tuple<ITestResults, TestInfo> ConvertToObject(JsonSerializer serializer, Newtonsoft.Json.Linq.JObject jBodyObject)
        {
            Tuple<ITestResults, TestInfo> resultTuple = null;
            // The helper fills resultTuple through its ref parameter and reports a
            // JsonSerializationException from the conversion as InvalidOperationException naming
            // DestinationType.
            InternalConvertToObject(serializer, jBodyObject, ref resultTuple);
            return resultTuple;
        }
        
        private void InternalConvertToObject(JsonSerializer serializer, Newtonsoft.Json.Linq.JObject jBodyObject, ref Tuple<ITestResults, TestInfo> resultTuple)
        {
            try
            {
                // The cast matches DestinationType exactly. Its items are then copied into a new
                // tuple, because Tuple<SerializableTestResults, TestInfo> is not convertible to
                // Tuple<ITestResults, TestInfo>.
                var serilaizbaleResultTuple = (Tuple<SerializableTestResults, TestInfo>)jBodyObject.ToObject(DestinationType, serializer);
                resultTuple = Tuple.Create<ITestResults, TestInfo>(serilaizbaleResultTuple.Item1, serilaizbaleResultTuple.Item2);
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException($"An error occurred during conversion of the JSON body object to " +
                    $"the destination type {DestinationType}. See the inner exception for details.", ex);
            }
        }

        /// <summary>
        /// A single shared factory; each Create call returns a new BinaryStreamsJsonConverter.
        /// </summary>
        private static Factory __Factory { get; } = new Factory();
        internal class Factory : IBinaryStreamsJsonConverterFactory
        {
            public IBinaryStreamsJsonConverter Create()
            {
                return new BinaryStreamsJsonConverter();
            }
        }
    }
}
