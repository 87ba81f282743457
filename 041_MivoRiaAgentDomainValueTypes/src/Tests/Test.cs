using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// "Value" struct that wraps a long value (for demonstrating conversion from/to primitive Int64)
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<DivisionId, Int64>))]
    public struct DivisionId
    {
        /// <summary>
        /// default(DivisionId) holds 0, so DivisionId(0) equals Invalid and prints as its tag.
        /// </summary>
        public static readonly DivisionId Invalid;

        /// <summary>
        /// private primitive type member for holding value
        /// </summary>
        private Int64 _Value { get; set; }

        /// <summary>
        /// Stringifier tag for invalid value
        /// </summary>
        private const string InvalidString = "<DivisionId.Invalid>";
        
        /// <summary>
        /// Single instance value ctor
        /// </summary>
		public DivisionId(Int64 value)
		{
			this._Value = value;
		}
		
		/// <summary>
		/// Defer equality to int64 types
		/// </summary>
        public override bool Equals(System.Object obj)
        {
            return (obj is DivisionId) ? ((DivisionId)obj) == this : false;
        }

		/// <summary>
		/// Hash into value
		/// </summary>
        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }
        
        /// <summary>
        /// String to return the value, or the invalid tag
        /// </summary>
        public override string ToString()
        {
            // Compared by raw value, so any zero id shows the invalid tag.
            return (_Value == DivisionId.Invalid._Value) ?
                InvalidString
                : String.Format("{0}", _Value);
        }
        
		// Equality

        public static bool operator ==(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) == 0;
        }

        public static bool operator !=(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) != 0;
        }

        public static bool operator <(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) <  0;
        }

        public static bool operator <=(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) <= 0;
        }

        public static bool operator >(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) >  0;
        }

        public static bool operator >=(DivisionId v1, DivisionId v2)
        {
			return Compare(v1, v2) >= 0;
        }

		// Explicit conversions

        public static explicit operator Int64(DivisionId id)
        {
            // Invalid converts to 0 without throwing.
            return id._Value;
        }

		// Private compare methods

        private static int Compare(DivisionId v1, DivisionId v2)
        {
			if (v1._Value == v2._Value)
				return 0;
			return (v1._Value <= v2._Value) ? -1 : 1;
		}
		
		// Get the value ... this method is invoked by name through reflection by the type converter

        private Int64 GetValue()
        {
            // Must keep this name and stay non-public, because IntegralValueObjectConverter looks
            // it up with NonPublic binding.
            return _Value;
        }
    }

    /// <summary>
    /// "Value" struct that wraps a short value (for demonstrating conversion from/to primitive Int16)
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<ConnectionId, Int16>))]
    public struct ConnectionId
    {
        /// <summary>
        /// Invalid is -1, so default(ConnectionId) holds 0 and equals Zero, not Invalid.
        /// </summary>
        public static readonly ConnectionId Invalid = new ConnectionId(-1);
        public static readonly ConnectionId Zero    = new ConnectionId(0);

        /// <summary>
        /// private primitive type member for holding value
        /// </summary>
        private Int16 _value;
        
        /// <summary>
        /// Stringifier tag for invalid value
        /// </summary>
        private const string InvalidString = "<ConnectionId.Invalid>";
        
        /// <summary>
        /// Single instance value ctor
        /// </summary>
        public ConnectionId(Int16 value)
        {
            // The converter looks up this constructor by its exact Int16 parameter. Other numerics
            // are converted to Int16 first, and values above 32767 throw OverflowException.
            this._value = value;
        }

		/// <summary>
		/// Defer equality to int16 types
		/// </summary>
        public override bool Equals(System.Object obj)
        {
            return (obj is ConnectionId) ? ((ConnectionId)obj) == this : false;
        }
        
		/// <summary>
		/// Hash into value
		/// </summary>
        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        /// <summary>
        /// String to return the value, or the invalid tag
        /// </summary>
        public override string ToString()
        {
            return (_value == ConnectionId.Invalid._value) ?
                InvalidString
                : String.Format("{0}", _value);
        }

        public static ConnectionId operator +(ConnectionId v1, Int16 v2)
        {
            // Int16 addition is done in int and narrowed back. Invalid + 1 gives Zero, so the
            // invalid state is not kept.
            return new ConnectionId((Int16)(v1._value + v2));
        }
        
		// Equality

        public static bool operator ==(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) == 0;
        }

        public static bool operator !=(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) != 0;
        }

        public static bool operator <(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) <  0;
        }

        public static bool operator <=(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) <= 0;
        }

        public static bool operator >(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) >  0;
        }

        public static bool operator >=(ConnectionId v1, ConnectionId v2)
        {
			return Compare(v1, v2) >= 0;
        }

		// Explicit conversion
		
        public static explicit operator Int16(ConnectionId id)
        {
            return id._value;
        }

		// Private compare methods

        private static int Compare(ConnectionId v1, ConnectionId v2)
        {
			if (v1._value == v2._value)
				return 0;
			return (v1._value <= v2._value) ? -1 : 1;
		}
		
		// Get the value ... this method is invoked by name through reflection by the type converter

        private Int16 GetValue()
        {
            // Same reflection contract as DivisionId.GetValue: the name and non-public access must
            // not change.
            return _value;
        }
    }
}
