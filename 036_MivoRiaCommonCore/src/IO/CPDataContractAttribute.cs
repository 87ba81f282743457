/*
 * Declares a class-level attribute that gives a data contract a ushort key and switches for
 * byte-key serialization, schema generation and protobuf serialization, all on by default. It also
 * holds reserved byte keys and JSON key names. HasContext checks a protobuf context name against
 * the comma-separated list in ProtoContractContext.
 */
using System;
using System.Linq;

namespace MivoRia.Common.Core.IO {
    public class CPDataContractAttribute : Attribute {
        public const byte ByteKeyVersion = 0;
        public const byte ByteKeySuperclass = 254;
        public const byte ByteKeyInnerDataContract = 253; // key of an inner data contract embedded in its container
        public const byte ByteKeyDictionaryEnd = 255;
        public const string JsonKeyVersion = "V";
        public const string JsonKeySuperclass = "SUPER";
        public const string ProtocolBufferAllContexts = "ALL";

        public ushort Key {
            get;
            set;
        }
        public bool AllowByteKeySerialization { get; set; } = true;
        public bool AllowSchemaGeneration { get; set; } = true;
        public bool AllowProtoBufSerialization { get; set; } = true;
        public string ProtoContractContext { get; set; } = ProtocolBufferAllContexts;
        public CPDataContractAttribute() : this(0) {
        }
        public CPDataContractAttribute(ushort key) {
            Key = key;
        }

        /// <summary>
        /// "ALL" matches any context. Otherwise the string is split on commas with no trimming, so
        /// "A,B" matches "B" but "A, B" does not, because the second entry is " B".
        /// </summary>
        public bool HasContext(string context) {
            if (ProtoContractContext == ProtocolBufferAllContexts) return true;
            var contexts = ProtoContractContext.Split(',');
            return contexts.Any(c => c == context);
        }
    }
}
