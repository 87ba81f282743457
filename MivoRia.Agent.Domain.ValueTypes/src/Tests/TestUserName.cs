using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// User name a test signs in with. ToString gives the text itself; Invalid is the default, which holds none.
    /// </summary>
    [TypeConverter(typeof(StringValueObjectConverter<TestUserName>))]
    public struct TestUserName : IEquatable<TestUserName>
    {
        /// <summary>
        /// A null text gives Invalid.
        /// </summary>
        public TestUserName(string value) { _value = value; }

        public bool Equals(TestUserName other) => string.Equals(_value, other._value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is TestUserName other && Equals(other);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value ?? InvalidString;

        public static bool operator ==(TestUserName v1, TestUserName v2) => v1.Equals(v2);
        public static bool operator !=(TestUserName v1, TestUserName v2) => !v1.Equals(v2);

        public static readonly TestUserName Invalid = default;

        private readonly string _value;
        private static readonly string InvalidString = "<TestUserName.Invalid>";
    }
}
