/*
 * Declares BgpData's type list and its constants: the current version, the key strings and default
 * values for the randomizer, and the JSON, XML and byte keys and array sizes. The readers, writers
 * and Randomize in the class's utility file use these values.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    [Serializable]
    [DataContract]
    public partial class BgpData
        : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<BgpData>, IJsonReaderWriter, IJsonReader,
            IJsonWriter, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary,
            IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Returned by CurrentVersion, passed to GetVersionParameters and used as the default
        /// randomized version.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Equal to the version that UpdateVersion raises lower versions to.
        /// </summary>
        public const byte MinVersion = 2;

        public const string ClassName = "BgpData";

        public const string RandomizeVersionKey = ClassName + ".Version";

        public const string RandomizeCountItemsKey = ClassName + ".CountItems";
        public const string RandomizeCountUnchangedPeerResponsesKey = ClassName + ".CountUnchangedPeerResponses";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeHaveFirstItemMatchQueryPrefixKey = ClassName + ".HaveFirstItemMatchQueryPrefix";
        public const string RandomizeQueryPrefixKey = ClassName + ".QueryPrefix";
        public const string RandomizeUnchangedPeerIdKey = ClassName + ".UnchangedPeerId";
        public const string RandomizeUnchangedPeerPrefixKey = ClassName + ".UnchangedPeerPrefix";

        /// <summary>
        /// Key for the item array in string-keyed JSON and the name of the XML container element.
        /// Read(IDictionary&lt;string, JsonObject&gt;) also accepts "P" in its place.
        /// </summary>
        public const string JsonKeyBgpData = "Bgps";

#region Fields

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCountItems =
            new RandomizeParameter(RandomizeCountItemsKey, 1, 3);

        private static readonly RandomizeParameter RandomizeCountUnchangedPeerResponses = 
            new RandomizeParameter(RandomizeCountUnchangedPeerResponsesKey, 1, 3);

        /// <summary>
        /// Lists 0 nine times alongside 2, 3, 4 and 5, so random error codes come only from these
        /// values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode =
            new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 3, 4, 5);

        private static readonly RandomizeParameter RandomizeHaveFirstItemMatchQueryPrefix =
            new BooleanRandomizeParameter(RandomizeHaveFirstItemMatchQueryPrefixKey, 100);

        /// <summary>
        /// Candidate query prefixes. The unchanged-peer prefixes below use the same set, so
        /// collisions with item pairs can occur and are resolved by bumping the peer id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeQueryPrefix =
            new RandomizeParameter(RandomizeQueryPrefixKey, "5.5.5.0/24", "6.6.6.0/23", "7.7.7.0/22", "8.8.8.0/21",
                "9.9.9.0/20", "10.10.10.0/19", "11.11.11.0/18", "12.12.12.0/17", "13.13.13.0/16");

        private static readonly RandomizeParameter RandomizeUnchangedPeerId =
            new RandomizeParameter(RandomizeUnchangedPeerIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeUnchangedPeerPrefix =
            new RandomizeParameter(RandomizeUnchangedPeerPrefixKey, "5.5.5.0/24", "6.6.6.0/23", "7.7.7.0/22", "8.8.8.0/21",
                "9.9.9.0/20", "10.10.10.0/19", "11.11.11.0/18", "12.12.12.0/17", "13.13.13.0/16");

        #region json abbrev

        /// <summary>
        /// Short keys used by the push-test JSON form: "Q" for the query prefix and "P" for the
        /// item array.
        /// </summary>
        protected const string JsonKeyQueryAbbrev = "Q";
        protected const string JsonKeyPeersAbbrev = "P";
        private const string JsonSubKeyBgpDataItem = "Bgp";
        /// <summary>
        /// Positional array size for version 1: version, prefix, error, placeholder and items.
        /// </summary>
        private const int JsonSizeV1 = 5;

        #endregion

        #region byte const

        /// <summary>
        /// Version 2 adds the pair array after the items and keeps the placeholder, which gives 6
        /// slots.
        /// </summary>
        private const int JsonSizeV2 = 6;
        /// <summary>
        /// Version 3 drops the placeholder but keeps the pair array, which gives 5 slots.
        /// </summary>
        private const int JsonSizeV3 = 5;
        /// <summary>
        /// Keys for the byte-keyed dictionary form. Read and Write there use 1, 2 and 4.
        /// </summary>
        private const byte ByteKeyQueryPrefix = 1;
        private const byte ByteKeyError = 2;

        private const byte ByteKeyListItems = 4;
        private const byte ByteKeyListPeersUnchanged = 5;

        #endregion

#endregion
    }
}
