/*
 * Defines time value structs that each wrap one raw number and reserve one state as Invalid.
 * Milliseconds, Seconds and TimeMetric use a nullable field whose null default is Invalid,
 * Timestamp treats zero as Invalid, and TimeFrame pairs two Timestamps. Apart from TimeFrame, each
 * struct routes all comparison operators through a private Compare, and Equals, ToString and the
 * Invalid checks in its conversions build on ==. Explicit conversions to primitives map Invalid to
 * zero for Milliseconds and Seconds but throw for Timestamp. TimeMetric and Timestamp are bound to
 * IntegralValueObjectConverter, which reaches their public static Invalid field, private GetValue
 * and single-argument constructor by reflection.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    /// <summary>
    /// Time value in milliseconds
    /// </summary>
    [TypeConverter(typeof(MillisecondsTypeConverter))]
    public struct Milliseconds
    {
        /// <summary>
        /// Left at its default, so the nullable field is null; that null state is what the members
        /// below treat as Invalid.
        /// </summary>
        public static readonly Milliseconds Invalid;

        /// <summary>
        /// Null only for Invalid, since every constructor assigns a number.
        /// </summary>
        private Double?         _value;

        /// <summary>
        /// Largest double; casting it to Int32 or Int64 throws an OverflowException from Convert.
        /// </summary>
        public static readonly  Milliseconds   MaxValue         = new Milliseconds(Double.MaxValue);
        /// <summary>
        /// Zero doubles as the fallback for Invalid in the explicit Int32, Int64 and Double
        /// conversions.
        /// </summary>
        public static readonly  Milliseconds   MinValue         = new Milliseconds(0d);

        /// <summary>
        /// Milliseconds in one second; Seconds and TimeMetric multiply by it, e.g. 2 s gives 2000
        /// ms.
        /// </summary>
        public const            Int64          PerSecond        = 1000L;

        private const           MidpointRounding DefaultMidpointRoundingMode = MidpointRounding.AwayFromZero;
        private const           int              DefaultRoundDigits          = 3;

        private readonly static String InvalidString = "<Milliseconds.Invalid>";

        /// <summary>
        /// Integer inputs are stored exactly, without rounding.
        /// </summary>
        public  Milliseconds(int milliseconds)
        {
            _value  = milliseconds;
        }

        public Milliseconds(Int64 milliseconds)
        {
            _value  = milliseconds;
        }

        public Milliseconds(Single milliseconds)
        {
            // The Single widens to Double before rounding, so 0.1f, which widens to
            // 0.100000001490116, is stored as 0.1.
            _value = Milliseconds.Round(milliseconds);
        }

        public Milliseconds(Double milliseconds)
        {
            _value = Milliseconds.Round(milliseconds);
        }

        public static bool operator ==(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) == 0;
        }

        public static bool operator !=(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) != 0;
        }

        public static bool operator <(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) <  0;
        }

        public static bool operator <=(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) <= 0;
        }

        public static bool operator >(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) >  0;
        }

        public static bool operator >=(Milliseconds tm1, Milliseconds tm2)
        {
			return Compare(tm1, tm2) >= 0;
        }

        /// <summary>
        /// Shared by all six comparison operators, and Equals reaches it through ==, so any change
        /// here moves all of them together.
        /// </summary>
        private static int Compare(Milliseconds lhs, Milliseconds rhs)
        {
			// Invalid == Invalid
			if (lhs._value == rhs._value)
				return 0;
			return (lhs._value > rhs._value) ? 1 : -1;
		}

		public override bool Equals(System.Object obj)
        {
            // Only a boxed Milliseconds can be equal; a boxed Double with the same number is not.
            return (obj is Milliseconds) ? ((Milliseconds)obj) == this : false;
        }

        // Hash code based upon encapsulated "value property" package
        public override int GetHashCode()
        {
            // Nullable hashing gives 0 for Invalid and the double's own hash otherwise.
            return _value.GetHashCode();
        }

        public override String ToString()
        {
            // Valid values are formatted with the current culture, so 1.5 may print with a comma
            // in some cultures.
            return (this == Milliseconds.Invalid) ?
                InvalidString :
                String.Format("{0}", _value);
        }


        /// <summary>
        /// Truncates the fractional part toward zero, overflow throws an exception
        /// 
        /// Conversions: 
        /// 123.7561 -> 123
        /// -123.756 -> -123
        /// -0.7561 -> 0
        /// This is all accomplished with a "Convert.ToXXX" which incorporated all these semantic concepts
        /// </summary>
        public static explicit operator Int32(Milliseconds milliseconds)
        {
            // Invalid takes the MinValue path and yields 0 instead of throwing; valid values go
            // through ToInt.
            return (milliseconds != Milliseconds.Invalid) ?
                ToInt(milliseconds) :
                ToInt(MinValue);
        }

        public static explicit operator Int64(Milliseconds milliseconds)
        {
            // Same mapping with Int64 range: Invalid gives 0, and a value beyond that range such
            // as MaxValue throws.
            return (milliseconds != Milliseconds.Invalid) ?
                ToLong(                    
                    milliseconds
                    ) :
                ToLong(
                    MinValue
                    );
        }


        /// <summary>
        /// Return a double value with precision 3 digits
        /// </summary>
        public static explicit operator Double(Milliseconds milliseconds)
        {
            // Returns the stored, already rounded double; Invalid becomes 0 through a second pass
            // of this operator on MinValue.
            return (milliseconds != Milliseconds.Invalid) ?
                milliseconds._value.Value : 
                (Double)MinValue;
        }

        /// <summary>
        /// Returns the raw nullable, so a caller sees null for Invalid instead of the zero the
        /// explicit conversions give.
        /// </summary>
        private Nullable<double> GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Round to the default number of digits with the default midpoint rounding mode
        /// </summary>
        private static Double Round(Double doubleVal)
        {
            // E.g. 10.12367 becomes 10.124; a tie in the fourth decimal moves away from zero.
            return Math.Round(doubleVal, DefaultRoundDigits, DefaultMidpointRoundingMode);
        }

        private static Int32 ToInt(Milliseconds milliseconds)
        {
            // Truncating first means Convert.ToInt32, which rounds on its own, cannot turn 0.9
            // into 1; .Value throws on null, so callers screen out Invalid first.
            return Convert.ToInt32(
                Math.Truncate(
                    milliseconds._value.Value // nullable
                )
            );
        }

        private static Int64 ToLong(Milliseconds milliseconds)
        {
            // As in ToInt, truncating first keeps -2.7 at -2 instead of the -3 Convert.ToInt64
            // would round to.
            return Convert.ToInt64(
                Math.Truncate(
                    milliseconds._value.Value // nullable
                )
               );
        }
    }

    /// <summary>
    /// Time value in seconds
    /// </summary>
    [TypeConverter(typeof(SecondsTypeConverter))]
    public struct Seconds
    {
        /// <summary>
        /// Default value with a null field; new Seconds(0) is a distinct, valid zero because lifted
        /// == treats null and 0 as unequal.
        /// </summary>
        public static readonly Seconds  Invalid;

        /// <summary>
        /// Converting this to Milliseconds overflows the checked multiplication and throws.
        /// </summary>
        public static readonly  Seconds   MaxValue         = new Seconds(Int64.MaxValue);
        public static readonly  Seconds   MinValue         = new Seconds(0L);

        /// <summary>
        /// Seconds per minute, e.g. 3 minutes is 180 seconds.
        /// </summary>
        public const            Int64    PerMinute        = 60L;
               
        private readonly static String   InvalidString      = "<Seconds.Invalid>";

        /// <summary>
        /// Null only for Invalid; the single constructor always assigns a value.
        /// </summary>
        private Nullable<Int64>          _value;

        public Seconds(Int64 seconds)
        {
            _value = seconds;
        }

        public static bool operator ==(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) == 0;
        }

        public static bool operator !=(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) != 0;
        }

        public static bool operator <(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) <  0;
        }

        public static bool operator <=(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) <= 0;
        }

        public static bool operator >(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) >  0;
        }

        public static bool operator >=(Seconds lhs, Seconds rhs)
        {
			return Compare(lhs, rhs) >= 0;
        }


        public override bool Equals(System.Object obj)
        {
            return (obj is Seconds) ? ((Seconds)obj) == this : false;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override String ToString()
        {
            // Valid values print as the plain integer, e.g. 42.
            return (this == Invalid) ?
                InvalidString :
                String.Format("{0}", _value);
        }

        public static explicit operator Milliseconds(Seconds seconds)
        {
            // The Int64 cast reads the whole seconds and the checked product goes to the Int64
            // constructor of Milliseconds, so 90 s becomes exactly 90000 ms, and more than
            // Int64.MaxValue / 1000 seconds throws an OverflowException.
            return (seconds != Seconds.Invalid) ?
                new Milliseconds(checked((Int64)seconds * Milliseconds.PerSecond)) :
                Milliseconds.Invalid;
        }

        public static explicit operator Int64(Seconds seconds)
        {
            // Invalid maps to 0 by casting MinValue through this same operator, which returns its
            // value directly since MinValue is not Invalid.
            return (seconds != Seconds.Invalid) ?
                (seconds._value.Value) :
                (Int64)Seconds.MinValue;
        }

        /// <summary>
        /// Lifted comparisons: two nulls count as equal, and between two numbers the larger returns
        /// 1.
        /// </summary>
        private static int Compare(Seconds lhs, Seconds rhs)
        {
			// Invalid == Invalid
			if (lhs._value == rhs._value)
				return 0;
			return (lhs._value > rhs._value) ? 1 : -1;
		}

		/// <summary>
		/// Returns the raw nullable, null for Invalid.
		/// </summary>
		private Nullable<Int64> GetValue()
        {
            return _value;
        }
    }

    /// <summary>
    /// Describes a time interval between the beginning and end timestamps
    /// </summary>
    [TypeConverter(typeof(TimeFrameTypeConverter))]
    public struct TimeFrame
    {
        /// <summary>
        /// Its default Begin and End are Timestamps of value 0, which equal Timestamp.Invalid, so
        /// IsInvalid is true for it.
        /// </summary>
        public static readonly TimeFrame  Invalid;

        private readonly static String InvalidString = "<TimeFrame.Invalid>";

        /// <summary>
        /// Set only by the constructor, which does not check that Begin precedes End.
        /// </summary>
        public Timestamp Begin { get; private set; }
        public Timestamp End { get; private set; }

        /// <summary>
        /// Indicates whether this instance is either the special Invalid instance or has properties that are not set (invalid values).
        /// </summary>
        public Boolean IsInvalid => ((this == Invalid) || (Begin == Timestamp.Invalid) || (End == Timestamp.Invalid));

        /// <summary>
        /// Chaining to this() zero-initializes the auto-property backing fields, which a struct
        /// constructor must assign before setting properties in older C# versions.
        /// </summary>
        public TimeFrame(Timestamp begin, Timestamp end) : this()
        {
            Begin   = begin;
            End     = end;
        }

        public static bool operator ==(TimeFrame t1, TimeFrame t2)
        {
            // A frame equals Invalid only when both endpoints are zero.
            return (t1.Begin == t2.Begin) && (t1.End == t2.End);
        }

        public static bool operator !=(TimeFrame t1, TimeFrame t2)
        {
            // Written as the exact negation of ==, so the two operators never agree.
            return (t1.Begin != t2.Begin) || (t1.End != t2.End);
        }

        public override bool Equals(System.Object obj)
        {
            return (obj is TimeFrame) ? (this == ((TimeFrame)obj)) : false;
        }

        public override int GetHashCode()
        {
            // XOR of the endpoint hashes; swapped frames such as (5,9) and (9,5) hash alike but
            // stay unequal.
            return Begin.GetHashCode() ^ End.GetHashCode();
        }

        public override string ToString()
        {
            // Only the all-zero frame prints the Invalid tag; a frame with one zero endpoint
            // prints e.g. <Timestamp.Invalid>,9.
            return (this == TimeFrame.Invalid) ?
                TimeFrame.InvalidString :
                String.Format("{0},{1}", Begin, End);
        }
    }

    /// <summary>
    /// Metric holding time value in seconds
    /// </summary>
    [TypeConverter(typeof(TypeConverters.IntegralValueObjectConverter<TimeMetric, System.Double>))]
    public struct TimeMetric
    {
        /// <summary>
        /// Factory default, invalid flyweight instance
        /// </summary>
        public static readonly TimeMetric Invalid = new TimeMetric();

        /// <summary>
        /// Encapsulated value is held in seconds
        /// </summary>
        private Nullable<double> _value;

        /// <summary>
        /// Return the value in milliseconds
        /// </summary>
        public Nullable<double> ToMilliseconds()
        {
            // E.g. 1.5 seconds gives 1500; Invalid gives null rather than zero.
            return _value == null ? null : (_value * (System.Int64)Milliseconds.PerSecond) ;
        }

        /// <summary>
        /// Return the reference value in seconds
        /// </summary>
        public Nullable<double> ToSeconds()
        {
            // Returns the stored seconds unchanged, null for Invalid.
            return _value;
        }

        /// <summary>
        /// IntegralValueObjectConverter compares incoming strings with the ToString of Invalid, so
        /// this tag is what parses back to Invalid.
        /// </summary>
        private readonly static String InvalidString = "<TimeMetric.Invalid>";

        /// <summary>
        /// Specialized equality
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            return (obj is TimeMetric) ? ((TimeMetric)obj) == this : false;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            // The round-trip R format keeps enough digits for the converter's Double.Parse to
            // rebuild the same double; .Value cannot see null here because Invalid is handled
            // first.
            return (this == TimeMetric.Invalid) ?
                InvalidString :
                String.Format("{0:R}", _value.Value);
        }


        public static bool operator ==(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) == 0;
        }

        public static bool operator !=(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) != 0;
        }

        public static bool operator <(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) <  0;
        }

        public static bool operator <=(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) <= 0;
        }

        public static bool operator >(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) >  0;
        }

        public static bool operator >=(TimeMetric lhs, TimeMetric rhs)
        {
			return Compare(lhs, rhs) >= 0;
        }

        /// <summary>
        /// Lifted comparisons: two nulls count as equal, and between two numbers the larger returns
        /// 1.
        /// </summary>
        private static int Compare(TimeMetric lhs, TimeMetric rhs)
        {
			// Invalid == Invalid
			if (lhs._value == rhs._value)
				return 0;
			return (lhs._value > rhs._value) ? 1 : -1;
		}
        /// <summary>
        /// IntegralValueObjectConverter looks this up as the public instance constructor taking its
        /// P type, Double, so the parameter type must stay Double; unlike Milliseconds, no rounding
        /// is applied.
        /// </summary>
        public TimeMetric( Double seconds )
        {
            _value = seconds;
        }
        /// <summary>
        /// Found by name among non-public instance methods by IntegralValueObjectConverter, so
        /// renaming it or making it public breaks that lookup.
        /// </summary>
        private Nullable<double> GetValue()
        {
            return _value;
        }
    }

    /// <summary>
    /// Timestamp relative to an epoch
    /// </summary>
    [TypeConverter(typeof(TypeConverters.IntegralValueObjectConverter<Timestamp, Int64>))]
    public struct Timestamp
    {
        /// <summary>
        /// Zero is the Invalid marker, so default(Timestamp) is also Invalid and a real timestamp
        /// of 0 cannot be represented.
        /// </summary>
        public static readonly Timestamp Invalid = new Timestamp(0L);

        private readonly static String       InvalidString = "<Timestamp.Invalid>";

        /// <summary>
        /// Raw count since the epoch; this struct does not fix its unit.
        /// </summary>
        private Int64         _value;

        public Timestamp(Int64  timeValue)
        {
            _value = timeValue;
        }

        public static bool operator ==(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) == 0;
        }

        public static bool operator !=(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) != 0;
        }

        /// <summary>
        /// Returns the raw difference as Int64 with no Invalid check, e.g. 1500 minus 1000 gives
        /// 500.
        /// </summary>
        public static Int64 operator -(Timestamp t1, Timestamp t2)
        {
            return t1._value - t2._value;
        }

        public static Int64 operator +(Timestamp t1, Timestamp t2)
        {
            // Adds raw values without an Invalid check, so an Invalid operand contributes zero.
            return t1._value + t2._value;
        }

        public static bool operator <(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) <  0;
        }

        public static bool operator <=(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) <= 0;
        }

        public static bool operator >(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) >  0;
        }

        public static bool operator >=(Timestamp t1, Timestamp t2)
        {
			return Compare(t1, t2) >= 0;
        }

        /// <summary>
        /// Plain Int64 ordering; unlike the nullable structs there is no null state to handle.
        /// </summary>
        private static int Compare(Timestamp t1, Timestamp t2)
        {
			if (t1._value == t2._value)
				return 0;

			return (t1._value <= t2._value) ? -1 : 1;
		}

        public static explicit operator Int64(Timestamp timestamp)
        {
            // Unlike Milliseconds and Seconds, Invalid is not mapped to zero here but throws,
            // because zero is the Invalid marker itself.
            if(timestamp == Timestamp.Invalid)
                throw new ArgumentException("timestamp is invalid", nameof(timestamp));

            return timestamp._value;
        }

        public static explicit operator UInt64(Timestamp timestamp)
        {
            if(timestamp == Timestamp.Invalid)
                throw new ArgumentException("timestamp is invalid", nameof(timestamp));

            // Same Invalid check as the Int64 conversion, then a cast to UInt64.
            return (UInt64) timestamp._value;
        }
        public override bool Equals(System.Object obj)
        {
            return (obj is Timestamp) ? (this == ((Timestamp)obj)) : false;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            // Any non-zero value prints as its plain integer, e.g. 1500.
            return (this == Timestamp.Invalid) ?
                Timestamp.InvalidString :
                _value.ToString();
        }

        /// <summary>
        /// Found by name through reflection by IntegralValueObjectConverter; for Invalid it returns
        /// 0, not the tag.
        /// </summary>
        private Int64 GetValue()
        {
            return _value;
        }
    }
}
