/*
 * Wraps a raw Int64 time value and reserves 0 as Invalid. The explicit numeric conversions refuse
 * Invalid, while subtraction and the FromTimeValue factories do not check it. Equality and hashing
 * use the raw value.
 */
using System;

namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct Timestamp
	{
		private Int64 _value;

		/// <summary>
		/// Any timestamp built from 0, including default(Timestamp), equals Invalid.
		/// </summary>
		public static readonly Timestamp Invalid = new Timestamp(0L);
		public static bool operator ==(Timestamp t1, Timestamp t2)
		{
			return t1._value == t2._value;
		}

		public static bool operator !=(Timestamp t1, Timestamp t2)
		{
			return t1._value != t2._value;
		}

		/// <summary>
		/// This returns the raw difference; Invalid operands count as 0, so t - Invalid is t's own
		/// value.
		/// </summary>
		public static Int64 operator -(Timestamp t1, Timestamp t2)
		{
			return t1._value - t2._value;
		}

		public static explicit operator Int64(Timestamp timestamp)
		{
			// The guard throws ArgumentException so that 0 never escapes as a real time.
			if (timestamp == Invalid)
				throw new ArgumentException("timestamp is invalid", "timestamp");

			return timestamp._value;
		}

		public static explicit operator UInt64(Timestamp timestamp)
		{
			if (timestamp == Invalid)
				throw new ArgumentException("timestamp is invalid", "timestamp");

			// In an unchecked context a negative value wraps to a large unsigned number, for
			// example -1 becomes 18446744073709551615.
			return (UInt64) timestamp._value;
		}

		public static Timestamp FromTimeValue(UInt64 timeValue)
		{
			// In an unchecked context, values above Int64.MaxValue wrap to negative numbers.
			return new Timestamp((Int64) timeValue);
		}

		public static Timestamp FromTimeValue(Int64 timeValue)
		{
			return new Timestamp((Int64) timeValue);
		}

		public override Boolean Equals(Object obj)
		{
			return (obj != null) && (obj.GetType() == base.GetType()) && (((Timestamp) obj)._value == _value);
		}

		public override Int32 GetHashCode()
		{
			return this._value.GetHashCode();
		}

		public override String ToString()
		{
			if (this == Invalid)
				return "<invalid-timestamp>";

			// The plain ToString uses the current culture; for an Int64 this only affects the
			// negative sign.
			return this._value.ToString();
		}
		private Timestamp(Int64 timeValue)
		{
			this._value = timeValue;
		}
	}
}
