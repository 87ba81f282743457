/*
 * Keeps a TCP/UDP port number as an Int32 inside a value type, so ports do not mix with plain
 * integers. Values enter through the FromValue overloads, which the implicit operators call. The
 * int and uint overloads mask the value into 0..65535, while the short and ushort overloads store
 * it unmasked. The named constants are built through those same conversions. Undefined gets its
 * own text in ToString.
 */
using System;
using System.Globalization;

namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct IPPort
	{
		// methods
		public static IPPort FromValue(int portValue)
		{
			// Masking with MaxPort keeps only the low 16 bits, so 70000 becomes 4464 and -1
			// becomes 65535.
			return new IPPort(portValue & IPPort.MaxPort);
		}

		public static IPPort FromValue(short portValue)
		{
			// A short is sign-extended and not masked, so -1 stays -1 here, unlike the int
			// overload.
			return new IPPort(portValue);
		}

		public static IPPort FromValue(uint portValue)
		{
			// For example, 4294967295 casts to int -1 and then masks to 65535.
			return new IPPort((int) portValue & IPPort.MaxPort);
		}

		public static IPPort FromValue(ushort portValue)
		{
			return new IPPort(portValue);
		}

		// operators
		public static implicit operator IPPort(int portValue)
		{
			return FromValue(portValue);
		}

		public static implicit operator IPPort(short portValue)
		{
			return FromValue(portValue);
		}

		public static implicit operator IPPort(uint portValue)
		{
			return FromValue(portValue);
		}

		public static implicit operator IPPort(ushort portValue)
		{
			return FromValue(portValue);
		}

		public static implicit operator Int32(IPPort port)
		{
			return port._value;
		}

		public static implicit operator Int16(IPPort port)
		{
			// Ports above 32767 do not fit; in an unchecked context 40000 comes back as -25536.
			return (Int16) port._value;
		}

		public static explicit operator UInt32(IPPort port)
		{
			return (UInt32) port._value;
		}

		public static explicit operator UInt16(IPPort port)
		{
			return (UInt16) port._value;
		}

		// Object methods
		public override String ToString()
		{
			// Default struct equality compares _value.
			if (this.Equals(Undefined))
				return "<undefined-port>";

			return this._value.ToString("D", CultureInfo.InvariantCulture);
		}

		// constants
		public const Int32 MaxPort = UInt16.MaxValue;
		public const Int32 MinPort = 0;

		/// <summary>
		/// The cast runs through FromValue(int), which masks -1 to 65535, so Undefined equals port
		/// 65535.
		/// </summary>
		public static readonly IPPort Undefined = (IPPort) (-1);

		public static readonly IPPort FtpData = (IPPort) 20;
		public static readonly IPPort Ftp = (IPPort) 21;
		public static readonly IPPort Ssh = (IPPort) 22;
		public static readonly IPPort Smtp = (IPPort) 25;
		public static readonly IPPort Http = (IPPort) 80;
		public static readonly IPPort Sftp = (IPPort) 115;
		public static readonly IPPort Ntp = (IPPort) 123;
		public static readonly IPPort Imap = (IPPort) 143;
		public static readonly IPPort Imap3 = (IPPort) 220;
		public static readonly IPPort Https = (IPPort) 443;
		public static readonly IPPort Imaps = (IPPort) 993;

		// fields
		private Int32 _value;

		// constructors
		private IPPort(Int32 port)
		{
			this._value = port;
		}
	}
}
