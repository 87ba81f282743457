using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Test id of a scheduled, instant or manual (server started) run. The kind is the first
    /// non-zero id, checked manual first; all zero is Invalid. Text form: prefix char + number ("M7").
    /// </summary>
    [TypeConverter(typeof(TestIdTypeConverter))]
    public struct TestId : IComparable<TestId>, IEquatable<TestId>
    {
        public TestId(long testId, long instantTestId, long serverTestId)
        {
            _scheduled = testId;
            _instant = instantTestId;
            _manual = serverTestId;
        }

        public TestId(long testId, long instantTestId) : this(testId, instantTestId, 0) { }

        public TestIdType IdType =>
            _manual != 0 ? TestIdType.Manual :
            _instant != 0 ? TestIdType.Instant :
            _scheduled != 0 ? TestIdType.Scheduled : TestIdType.Invalid;

        public int CompareTo(TestId other)
        {
            var c = IdType.CompareTo(other.IdType);
            return c != 0 ? c : GetValue().CompareTo(other.GetValue());
        }

        public bool Equals(TestId other) => _scheduled == other._scheduled && _instant == other._instant && _manual == other._manual;
        public override bool Equals(object obj) => obj is TestId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(_scheduled, _instant, _manual);
        public override string ToString() => (this != Invalid) ? $"{(char)IdType}{GetValue()}" : InvalidString;

        public static bool operator ==(TestId v1, TestId v2) => v1.Equals(v2);
        public static bool operator !=(TestId v1, TestId v2) => !v1.Equals(v2);

        /// <summary>
        /// The id of the run's own kind; Invalid casts to 0.
        /// </summary>
        public static explicit operator long(TestId id) => id.GetValue();

        internal long GetValue() => IdType switch
        {
            TestIdType.Manual => _manual,
            TestIdType.Instant => _instant,
            _ => _scheduled
        };

        public static readonly TestId Invalid = new TestId();

        private readonly long _scheduled;
        private readonly long _instant;
        private readonly long _manual;
        private static readonly string InvalidString = "<TestId.Invalid>";
    }
}
