/*
 * Holds an inclusive range and a fallback default for integer settings, fixed at construction. The
 * Validate overloads return a value unchanged when it lies inside the range, and return the
 * default otherwise.
 */
namespace MivoRia.Api.Insight.Core
{
	public class ConfigParameterIntegerLimits
	{
		private long _default;
		private long _max;
		private long _min;

		public long Default
		{
			get { return _default; }
		}
		public int DefaultInt
		{
			get { return (int)_default; }
		}
		public long Max
		{
			get { return _max; }
		}
		public int MaxInt
		{
			get { return (int)_max; }
		}
		public long Min
		{
			get { return _min; }
		}
		public int MinInt
		{
			get { return (int)_min; }
		}

		/// <summary>
		/// Normalizes the arguments so that min &lt;= default &lt;= max holds. For example, (50,
		/// 10, 1) swaps to min 1 and max 10, and then clamps the default down to 10.
		/// </summary>
		public ConfigParameterIntegerLimits(long defaultValue, long minValue, long maxValue)
		{

			// Reset values depending on the proper range
			if (minValue > maxValue)
			{
				long tmp = minValue;
				minValue = maxValue;
				maxValue = tmp;
			}
			if (defaultValue < minValue)
			{
				defaultValue = minValue;
			}
			else if (defaultValue > maxValue)
			{
				defaultValue = maxValue;
			}

			_default = defaultValue;
			_max = maxValue;
			_min = minValue;
		}


		/// <summary>
		/// Shortcut that keeps the validated value and drops the validity flag.
		/// </summary>
		public long Validate(long value)
		{
			long valueValidated = 0;
			Validate(value, out valueValidated);
			return valueValidated;
		}
		/// <summary>
		/// Returns false and substitutes the default when the value lies outside [Min, Max]. Both
		/// bounds are inclusive, so a value equal to Min or Max is accepted.
		/// </summary>
		public bool Validate(long value, out long valueValidated)
		{

			bool isValid = true;
			if (_min <= value && _max >= value)
			{
				valueValidated = value;
			}
			else
			{
				valueValidated = _default;
				isValid = false;
			}

			return isValid;
		}

		public int Validate(int value)
		{
			int valueValidated = 0;
			Validate(value, out valueValidated);
			return valueValidated;
		}
		/// <summary>
		/// The range test is done in long, so limits wider than int still work. The default is only
		/// needed on failure, and it must fit in an int, or OverflowException is thrown instead of
		/// a value being returned.
		/// </summary>
		public bool Validate(int value, out int valueValidated)
		{

			bool isValid = true;
			if (_min <= value && _max >= value)
			{
				valueValidated = value;
			}
			else
			{
				isValid = false;
				if (int.MinValue <= _default && int.MaxValue >= _default)
				{
					valueValidated = (int)_default;
				}
				else
				{
					throw new global::System.OverflowException("The default value cannot be set to an 'int', since it's value is not between its MinValue and MaxValue.");
				}
			}

			return isValid;
		}

		public short Validate(short value)
		{
			short valueValidated = 0;
			Validate(value, out valueValidated);
			return valueValidated;
		}
		/// <summary>
		/// Same as the int version, but the fallback default must fit in a short.
		/// </summary>
		public bool Validate(short value, out short valueValidated)
		{

			bool isValid = true;
			if (_min <= value && _max >= value)
			{
				valueValidated = value;
			}
			else
			{
				isValid = false;
				if (short.MinValue <= _default && short.MaxValue >= _default)
				{
					valueValidated = (short)_default;
				}
				else
				{
					throw new global::System.OverflowException("The default value cannot be set to a 'short', since it's value is not between its MinValue and MaxValue.");
				}
			}

			return isValid;
		}

		public byte Validate(byte value)
		{
			byte valueValidated = 0;
			Validate(value, out valueValidated);
			return valueValidated;
		}
		/// <summary>
		/// Same as the int version, but the fallback default must fit in 0..255.
		/// </summary>
		public bool Validate(byte value, out byte valueValidated)
		{

			bool isValid = true;
			if (_min <= value && _max >= value)
			{
				valueValidated = value;
			}
			else
			{
				isValid = false;
				if (byte.MinValue <= _default && byte.MaxValue >= _default)
				{
					valueValidated = (byte)_default;
				}
				else
				{
					throw new global::System.OverflowException("The default value cannot be set to a 'byte', since it's value is not between its MinValue and MaxValue.");
				}
			}

			return isValid;
		}
	}
}
