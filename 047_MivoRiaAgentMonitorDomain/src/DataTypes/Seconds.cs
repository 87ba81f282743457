/*
 * Holds a duration in whole seconds as an Int64. It converts implicitly to and from int and long,
 * and explicitly to Milliseconds.
 */
using System;

namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct Seconds
	{
		private Int64 _value;

		public Seconds(int seconds)
		{
			_value = seconds;
		}
		public Seconds(Int64 seconds)
		{
			_value = seconds;
		}
		public override String ToString()
		{
			return String.Format("{0}s", _value);
		}

		public static explicit operator Milliseconds(Seconds seconds)
		{
			// Multiplying by 1000 can overflow the Int64 for very large values; 3 s becomes 3000
			// ms.
			return new Milliseconds(((Int64) seconds)*1000);
		}

		public static implicit operator Int32(Seconds seconds )
		{
			// This truncates to the low 32 bits when the value exceeds the Int32 range.
			return (int) seconds._value;
		}

		public static implicit operator Int64(Seconds seconds)
		{
			return seconds._value;
		}

		public static implicit operator Seconds(int seconds)
		{
			return new Seconds(seconds);
		}

		public static implicit operator Seconds(Int64 seconds)
		{
			return new Seconds(seconds);
		}
	}
}
