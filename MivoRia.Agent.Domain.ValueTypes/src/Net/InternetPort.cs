using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Net
{
    /// <summary>
    /// TCP/UDP port number 0..65535; the well-known ports are named. Invalid is the default, which holds no value.
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<InternetPort, ushort>))]
    public struct InternetPort : IComparable<InternetPort>
    {
        /// <summary>
        /// Every ushort is a port, so this constructor cannot fail.
        /// </summary>
        public InternetPort(ushort value) { _value = value; }

        /// <summary>
        /// Invalid sorts before every port, including 0.
        /// </summary>
        public int CompareTo(InternetPort other) => Nullable.Compare(_value, other._value);
        public override bool Equals(object obj) => obj is InternetPort other && other == this;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.HasValue ? _value.Value.ToString() : InvalidString;

        public static bool operator ==(InternetPort v1, InternetPort v2) => v1._value == v2._value;
        public static bool operator !=(InternetPort v1, InternetPort v2) => v1._value != v2._value;

        /// <summary>
        /// Casting Invalid throws instead of yielding 0.
        /// </summary>
        public static explicit operator ushort(InternetPort id) => id._value ?? throw new InvalidCastException("InternetPort is invalid");

        /// <summary>
        /// Ports outside 0..65535 throw ArgumentOutOfRangeException.
        /// </summary>
        public InternetPort(int value)
        {
            // The check runs before the narrowing cast, which would otherwise wrap 65536 to 0.
            if (value < ushort.MinValue || value > ushort.MaxValue) throw new ArgumentOutOfRangeException(nameof(value), value, "Not a port number");
            _value = (ushort)value;
        }

        /// <summary>
        /// This goes through the ushort cast, so Invalid throws here too.
        /// </summary>
        public static explicit operator int(InternetPort port) => (ushort)port;

        private ushort? GetValue() => _value;
        private readonly ushort? _value;

        /// <summary>
        /// Port 0 is a real value and is not equal to Invalid.
        /// </summary>
        public static readonly InternetPort Invalid = default;
        public static readonly InternetPort Ftp = new InternetPort(21);
        public static readonly InternetPort Ssh = new InternetPort(22);
        /// <summary>
        /// An alias, so Sftp == Ssh.
        /// </summary>
        public static readonly InternetPort Sftp = Ssh;
        public static readonly InternetPort Smtp = new InternetPort(25);
        public static readonly InternetPort Dns = new InternetPort(53);
        public static readonly InternetPort Http = new InternetPort(80);
        public static readonly InternetPort Https = new InternetPort(443);
        public static readonly InternetPort Ftps = new InternetPort(990);
        private static readonly string InvalidString = "<InternetPort.Invalid>";
    }
}
