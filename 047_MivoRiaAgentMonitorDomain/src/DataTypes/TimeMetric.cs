/*
 * Holds an optional duration in seconds as a double. Null marks Invalid, which is also the
 * default. ToMilliseconds and ToSeconds pass null through. Equality treats null and 0 as
 * different.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct TimeMetric
	{
		public static readonly TimeMetric Invalid;
		/// <summary>
		/// Null means no measurement; only the private constructor sets a value.
		/// </summary>
		private double? _value;

		public static TimeMetric FromSeconds(double seconds)
		{
			return new TimeMetric(seconds);
		}


		public double? ToMilliseconds()
		{
			double? value = this._value;
			double num = 1000.0;

			if (!value.HasValue)
				return default(double?);

			// This scales seconds to milliseconds, so 1.5 gives 1500.0.
			return value.GetValueOrDefault() * num;
		}

		public double? ToSeconds()
		{
			return this._value;
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != base.GetType())
				return false;

			double? value = ((TimeMetric) obj)._value;
			double? num2 = this._value;

			// GetValueOrDefault maps null to 0, so this test alone cannot tell null from 0.0. The
			// HasValue check below settles it. NaN never equals itself here.
			if (value.GetValueOrDefault() != num2.GetValueOrDefault())
				return false;

			return value.HasValue == num2.HasValue;
		}
		public override int GetHashCode()
		{
			// Nullable hashing gives 0 for null, the same as for 0.0.
			return this._value.GetHashCode();
		}

		public override string ToString()
		{
			if (!this._value.HasValue)
				return "<invalid-time-metric>";

			// The format uses the current culture, so 1.5 gives "1.500", or "1,500" in some
			// locales.
			return string.Format("{0:F3}", this._value.Value);
		}

		public static bool operator ==(TimeMetric tm1, TimeMetric tm2)
		{
			double? value1 = tm1._value;
			double? value2 = tm2._value;

			if (value1.GetValueOrDefault() != value2.GetValueOrDefault())
				return false;

			return value1.HasValue == value2.HasValue;
		}

		public static bool operator !=(TimeMetric tm1, TimeMetric tm2)
		{
			double? value1 = tm1._value;
			double? value2 = tm2._value;

			if (value1.GetValueOrDefault() != value2.GetValueOrDefault())
				return true;

			// This mirrors ==: the values differ, or one side is null and the other is 0.
			return !(value1.HasValue == value2.HasValue);

		}

		private TimeMetric(double seconds)
		{
			this._value = new double?(seconds);
		}

	}
}
