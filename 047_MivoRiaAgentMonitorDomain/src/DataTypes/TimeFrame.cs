/*
 * Pairs a begin and an end Timestamp, with value equality on both.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct TimeFrame
	{
		public static readonly TimeFrame Invalid;

		public Timestamp Begin
		{
			get; private set ;
		}

		public Timestamp End
		{
			get; private set ;
		}

		public bool IsInvalid
		{
			get
			{
				// A default Timestamp holds 0, which equals Timestamp.Invalid, so a frame is
				// invalid if either end is unset or 0.
				return this == Invalid || Begin == Timestamp.Invalid || End == Timestamp.Invalid;
			}
		}

		public static bool operator ==(TimeFrame t1, TimeFrame t2)
		{
			return t1.Begin == t2.Begin && t1.End == t2.End;
		}

		public static bool operator !=(TimeFrame t1, TimeFrame t2)
		{
			return t1.Begin != t2.Begin || t1.End != t2.End;
		}

		public static TimeFrame FromTimestamps(Timestamp begin, Timestamp end)
		{
			return new TimeFrame(begin, end);
		}

		public override bool Equals(object obj)
		{
			// Equals checks the same fields as the == operator, but it also requires the argument
			// to be a boxed TimeFrame.
			if (obj != null && obj.GetType() == base.GetType() && ((TimeFrame) obj).Begin == this.Begin)
				return ((TimeFrame) obj).End == this.End;
			return false;
		}

		public override int GetHashCode()
		{
			// XOR of equal hashes is 0, so every frame whose Begin equals End hashes to 0.
			return this.Begin.GetHashCode() ^ this.End.GetHashCode();
		}

		public override string ToString()
		{
			// Only the all-default frame prints as invalid. A frame with one zero end prints as
			// "[<invalid-timestamp>, 123]".
			if (this == Invalid)
				return "[<invalid-timeframe>]";

			return string.Format("[{0}, {1}]", this.Begin, this.End);
		}

		private TimeFrame(Timestamp begin, Timestamp end)
		{
			// In older C#, a struct constructor must fully assign this before it calls the
			// auto-property setters below.
			this = default (TimeFrame);
			this.Begin = begin;
			this.End = end;
		}

	}

}
