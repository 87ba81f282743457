/*
 * Wraps a Guid as a message instance id. New ids come from Guid.NewGuid, and parsed ids from
 * Guid.Parse; both private constructors are reached through these two factory methods. Comparison,
 * equality and hashing all delegate to the Guid, and the default instance serves as Invalid.
 */
using System;

namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    ///     Represents a unique GUID for a Message instance
    /// </summary>
    public struct UniqueMessageId
    {
        /// <summary>
        /// The "N" format is 32 hex digits with no hyphens or braces.
        /// </summary>
        private const string GuidFormat = "N";

        /// <summary>
        /// A default struct holding Guid.Empty.
        /// </summary>
        public static readonly UniqueMessageId Invalid;

        private Guid _id;

        public Guid Value => _id;

        public static bool operator ==(UniqueMessageId id1, UniqueMessageId id2) => id1.Value == id2.Value;
        public static bool operator !=(UniqueMessageId id1, UniqueMessageId id2) => id1.Value != id2.Value;
        /// <summary>
        /// Orders by Guid.CompareTo, so ids from NewGuid carry no creation-time order.
        /// </summary>
        public static bool operator <(UniqueMessageId id1, UniqueMessageId id2) => id1.Value.CompareTo(id2.Value) < 0;
        public static bool operator >(UniqueMessageId id1, UniqueMessageId id2) => id1.Value.CompareTo(id2.Value) > 0;
        public static bool operator <=(UniqueMessageId id1, UniqueMessageId id2) => id1.Value.CompareTo(id2.Value) <= 0;
        public static bool operator >=(UniqueMessageId id1, UniqueMessageId id2) => id1.Value.CompareTo(id2.Value) >= 0;

        public static UniqueMessageId FromString(string uniqueMsgIdString) =>
            new UniqueMessageId(uniqueMsgIdString);

        public static UniqueMessageId NewUniqueMessageId() =>
            new UniqueMessageId(Guid.NewGuid());

        private UniqueMessageId(Guid guid)
        {
            _id = guid;
        }

        private UniqueMessageId(string uniqueMsgIdString)
        {
            // Guid.Parse accepts the "N" text that ToString emits, so the text round-trips; other
            // text throws FormatException, and null throws ArgumentNullException.
            _id = Guid.Parse(uniqueMsgIdString);
        }

        public override bool Equals(object obj) =>
            obj is UniqueMessageId id && id == this;

        public override int GetHashCode() => Value.GetHashCode();

        /// <summary>
        /// Invalid is compared by value, so any id equal to Guid.Empty, including one parsed from
        /// text, prints as "&lt;Invalid&gt;".
        /// </summary>
        public override string ToString() => this != Invalid ? _id.ToString(GuidFormat) : "<Invalid>";
    }
}
