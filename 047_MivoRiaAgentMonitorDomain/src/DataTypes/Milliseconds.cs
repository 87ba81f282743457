/*
 * Holds a duration in milliseconds as an Int64. It converts implicitly to and from int and long,
 * and to double. It converts explicitly to Seconds.
 */
using System;

namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct Milliseconds
	{
		private Int64 _value;

		public const Int64 PerSecond = 1000L;

		public Milliseconds(int milliseconds)
		{
			_value = milliseconds;
		}

		public Milliseconds(Int64 milliseconds)
		{
			_value = milliseconds;
		}

		public override String ToString()
		{
			return String.Format("{0}ms", _value);
		}

		public static explicit operator Seconds(Milliseconds milliseconds)
		{
			// Integer division truncates toward zero, so 1999 ms gives 1 s and -1500 ms gives -1
			// s.
			return new Seconds(((Int64) milliseconds)/PerSecond);
		}

		public static implicit operator Int32(Milliseconds milliseconds )
		{
			// Values outside the Int32 range are truncated to their low 32 bits, unless the code
			// runs in a checked context.
			return (int) milliseconds._value;
		}

		public static implicit operator Int64(Milliseconds milliseconds)
		{
			return milliseconds._value;
		}

		public static implicit operator Double(Milliseconds milliseconds)
		{
			return (double) milliseconds._value;
		}

		public static implicit operator Milliseconds(int millisecondsValue)
		{
			return new Milliseconds(millisecondsValue);
		}

		public static implicit operator Milliseconds(Int64 millisecondsValue)
		{
			return new Milliseconds(millisecondsValue);
		}
	}
}
