/*
 * Describes how one property or field is serialized, and several may be stacked on the same
 * member. The settings cover its byte key, whether it is required or nullable, numeric bounds, an
 * optional default, the JSON key and date format, a type override, and Usage flags that pick the
 * formats it applies to. Every constructor chains into the three-argument one, which sets the
 * bounds to the widest ranges so that nothing is limited unless a caller narrows them.
 */
using System;
using MivoRia.Common.Core.Utility;
using Newtonsoft.Json;
using ProtoBuf;

namespace MivoRia.Common.Core.IO {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class CPMemberAttribute : AutoMemberAttribute {
        /// <summary>
        /// The values combine as bits, so MsgPackAndJson is 1 + 2 = 3. The aliases share numbers
        /// with the main names: ByteKey equals MsgPack, and ReadWrite equals DoNotSpecify (0).
        /// </summary>
        [Flags]
        public enum Usage {
            MsgPack = 1,
            Json = 2,
            MsgPackAndJson = MsgPack + Json,
            ProtoBuf = 4,
            DoNotSpecify = 0, // no usage given: every format
            ByteKey = MsgPack, // spelling used by callers
            J0 = ProtoBuf, J1 = Json, Proto = ProtoBuf, ReadWrite = DoNotSpecify, // spellings used by the back-end data objects (022 marks its protobuf-only twin J0, where 084 says ProtoBuf)
        }

        public const string SpecialNamePrefix = "$";
        /// <summary>
        /// Built once by the parameterless constructor, so it has key 0, is not required and is
        /// nullable.
        /// </summary>
        private static readonly CPMemberAttribute _defaultAttribute = new CPMemberAttribute();
        public static CPMemberAttribute DefaultAttribute => _defaultAttribute;

        public byte CurrentVersion { get; set; }
        private bool _hasDefaultValue;

        private object _defaultValue;
        public object DefaultValue {
            get => _defaultValue;
            // Assigning any value, including null, sets HasDefaultValue. This lets "default is
            // null" be told apart from "no default given".
            set {
                _defaultValue = value;
                _hasDefaultValue = true;
            }
        }
        public bool HasDefaultValue => _hasDefaultValue;
        public bool IsNullable { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// True only when Name starts with "$". A null Name gives false.
        /// </summary>
        public bool IsSpecialAttribute => this.Name?.StartsWith(SpecialNamePrefix) ?? false;
        public bool IsTypeOverrideFlags { get; set; }
        public string SerializeDictionaryValues { get; set; }
        internal CPMemberAttribute SubTypeKey { get; set; }
        internal CPMemberAttribute SubTypeValue { get; set; }
        public long Min { get; set; }
        public ulong Max { get; set; }
        public double MinDouble { get; set; }
        public double MaxDouble { get; set; }
        public string Name { get; set; }
        public string JsonKey { get; set; }

        /// <summary>
        /// Returns null only when JsonDateFormat holds a number that is not a named Format member.
        /// Invalid is a named member, so the initial value comes back as Invalid, not null.
        /// </summary>
        public DateTimeUtility.Format? GetJsonDateFormat() {
            return Enum.IsDefined(typeof (DateTimeUtility.Format), JsonDateFormat) ? (DateTimeUtility.Format?)JsonDateFormat : null;
        }

        public DateTimeUtility.Format JsonDateFormat { get; set; } = DateTimeUtility.Format.Invalid;

        public Type TypeOverride { get; set; }

        public byte Key { get; set; }
        public Usage UsageFlags { get; set; }

        public CPMemberAttribute() : this(0, false, true) {
        }

        public CPMemberAttribute(byte key) : this(key, false, true) {
        }
        public CPMemberAttribute(byte key, bool isRequired) : this(key, isRequired, true) {
        }
        /// <summary>
        /// MinValue/MaxValue bounds mean that, by default, any long, ulong or double passes the
        /// range settings.
        /// </summary>
        public CPMemberAttribute(byte key, bool isRequired, bool isNullable) {
            Key = key;
            IsRequired = isRequired;
            IsNullable = isNullable;
            Min = long.MinValue;
            Max = ulong.MaxValue;
            MinDouble = double.MinValue;
            MaxDouble = double.MaxValue;
        }
    }
}
