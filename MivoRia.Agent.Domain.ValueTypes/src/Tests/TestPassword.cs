using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Password a test signs in with. ToString gives the text itself; Invalid is the default, which holds none.
    /// </summary>
    [TypeConverter(typeof(StringValueObjectConverter<TestPassword>))]
    public struct TestPassword : IEquatable<TestPassword>
    {
        /// <summary>
        /// A null text gives Invalid.
        /// </summary>
        public TestPassword(string value) { _value = value; }

        public bool Equals(TestPassword other) => string.Equals(_value, other._value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is TestPassword other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value ?? InvalidString;

        public static bool operator ==(TestPassword v1, TestPassword v2) => v1.Equals(v2);
        public static bool operator !=(TestPassword v1, TestPassword v2) => !v1.Equals(v2);

        /// <summary>
        /// The text itself; null for Invalid.
        /// </summary>
        public static explicit operator string(TestPassword password) => password._value;

        public static readonly TestPassword Invalid = default;

        private readonly string _value;
        private static readonly string InvalidString = "<TestPassword.Invalid>";
    }
}
