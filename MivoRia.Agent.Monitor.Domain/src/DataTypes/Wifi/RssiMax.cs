// RssiMax, taken from 047 DataTypes/Wifi/Wifi.cs (the rest of that file repeats 082's Wifi types).
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
/// <summary>
/// Value object for the peak RSSI reading. Constructed values are always greater than zero, so the
/// default value (zero) can serve as Invalid without colliding with any real reading.
/// </summary>
[TypeConverter(typeof(IntegralValueObjectConverter<RssiMax, int>))]
public struct RssiMax{

 
        #region declaration

        /// <summary>
        /// Never assigned, so this is default(RssiMax) with a stored value of zero, which both
        /// constructors reject; any uninitialised RssiMax compares equal to Invalid.
        /// </summary>
        public static readonly RssiMax Invalid;
        static readonly string InvalidString = "<RssiMax.Invalid>";
        readonly int _value;

        #endregion

        #region public

        public RssiMax(int rssiMaxValue)
        {     
            if (rssiMaxValue <= 0)
            {                
                // The first argument is the message and the second the parameter name, the reverse
                // of the usual order for ArgumentOutOfRangeException.
                throw new ArgumentOutOfRangeException("must be value > 0", "rssiMaxValue");
            }

            _value = rssiMaxValue;
        }
  
        /// <summary>
        /// Parses text such as "42". Null, blank, non-numeric and non-positive input each throw
        /// with its own error key, so callers can tell a missing metric from a bad one.
        /// </summary>
        public RssiMax(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            // Null is already handled above, so this only catches empty or whitespace-only text,
            // for example "" or "  ".
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            int i;

            // TryParse uses the current culture and rejects values outside the int range, so
            // "9999999999" fails here rather than overflowing.
            if (false == int.TryParse(value, out i))
            {   
                throw new ArgumentOutOfRangeException("RssiMax", value, "cp-wifi.internal.failure.metric-value-parse-error");
            }

            if (i <= 0)
            {
                throw new ArgumentOutOfRangeException("RssiMax", value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = i;
        }
     
        public static bool operator ==(RssiMax lhs, RssiMax rhs) { return (lhs._value == rhs._value); }
        public static bool operator !=(RssiMax lhs, RssiMax rhs) { return (false == (lhs == rhs)); }
        /// <summary>
        /// The conversion is explicit, so a count never turns into a bare int without a visible
        /// cast. Invalid converts to 0.
        /// </summary>
        public static explicit operator int(RssiMax RssiMax ) { return RssiMax._value; }
        public override bool Equals(object obj) { return (obj is RssiMax) && (this == (RssiMax)obj); }
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            // Checked first, so a default-constructed value prints the marker rather than "0".
            if (this == Invalid)
            {
                return InvalidString;
            }

            return string.Format("{0}",_value);
        }
        #endregion
    }
}
