using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Authentication token (e.g. a bearer or API token) a test sends. ToString gives the text itself; Invalid is the default, which holds none.
    /// </summary>
    [TypeConverter(typeof(StringValueObjectConverter<TestToken>))]
    public struct TestToken : IEquatable<TestToken>
    {
        /// <summary>
        /// A null text gives Invalid.
        /// </summary>
        public TestToken(string value) { _value = value; }

        public bool Equals(TestToken other) => string.Equals(_value, other._value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is TestToken other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value ?? InvalidString;

        public static bool operator ==(TestToken v1, TestToken v2) => v1.Equals(v2);
        public static bool operator !=(TestToken v1, TestToken v2) => !v1.Equals(v2);

        public static readonly TestToken Invalid = default;

        private readonly string _value;
        private static readonly string InvalidString = "<TestToken.Invalid>";
    }
}
