/*
 * Wraps Wi-Fi readings (maximum RSSI, security type, signal quality, signal strength, SSID,
 * transmit rate and transmitted byte count) in small immutable structs that check their input when
 * built from a number or from text. Each struct keeps one readonly field. Its static Invalid is
 * that struct's default value, and every type except SecurityType keeps constructed values apart
 * from it. Equality, hashing and the explicit casts all read that single field. ToString prints a
 * fixed marker for Invalid and the plain value otherwise, while the string constructors throw with
 * cp-wifi.internal.failure keys on null, blank or unparsable text.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
/// <summary>
/// The TypeConverterAttribute makes TypeDescriptor hand out IntegralValueObjectConverter over int
/// for RssiMax, so component-model code converts it through that converter rather than through the
/// struct's own constructors.
/// </summary>
[TypeConverter(typeof(IntegralValueObjectConverter<RssiMax, int>))]
public struct RssiMax{

 
        #region declaration

        /// <summary>
        /// Invalid is default(RssiMax) and holds 0. Both constructors reject values of 0 or below,
        /// so no constructed RssiMax compares equal to it.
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
                throw new ArgumentOutOfRangeException("must be value > 0", "rssiMaxValue");
            }

            _value = rssiMaxValue;
        }
  
        /// <summary>
        /// Parses with int.TryParse, which accepts surrounding white space and a leading sign. "42"
        /// is stored as 42, "-5" and "0" parse but fail the positive check, and "abc" fails
        /// parsing.
        /// </summary>
        public RssiMax(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            // The null test comes first so that null gets ArgumentNullException. This blank test
            // then catches empty and whitespace-only text before any parsing.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            int i;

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
        /// The cast returns the raw field, which is 0 for Invalid.
        /// </summary>
        public static explicit operator int(RssiMax RssiMax ) { return RssiMax._value; }
        public override bool Equals(object obj) { return (obj is RssiMax) && (this == (RssiMax)obj); }
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            // The Invalid check runs first so the default value prints as a marker rather than as
            // 0.
            if (this == Invalid)
            {
                return InvalidString;
            }

            return string.Format("{0}",_value);
        }
        #endregion
    }
[TypeConverter(typeof(StringValueObjectConverter<SecurityType>))]
public struct SecurityType{

 
        #region declaration

        /// <summary>
        /// Invalid holds a null string. A SecurityType built from null also holds null, so it
        /// equals Invalid and prints its marker.
        /// </summary>
        public static readonly SecurityType Invalid;
        static readonly string InvalidString = "<SecurityType.Invalid>";
        readonly string _value;

        #endregion

        #region public

        /// <summary>
        /// Maps exact, case-sensitive labels to mixed-case names: "WPA1 WPA2" becomes "Wpa Wpa2"
        /// and "WPA1" becomes "Wpa". Any other text, including "wep" or an empty string, is stored
        /// unchanged.
        /// </summary>
        public SecurityType(string value) {


            if(value != null)
            {
                switch(value)
                {
                    case "WEP":
                        _value = "Wep";
                        break;
                    case "WPA1":
                        _value = "Wpa";
                        break;
                    case "WPA2":
                        _value = "Wpa2";
                        break;
                    case "WPS":
                        _value = "Wps";
                        break;
                    case "WPA1 WPA2":
                        _value = "Wpa Wpa2";
                        break;
                    default:
                        _value = value;
                        break;
                }               
            }
            else
            {
                _value = value;
            }
        }
     
        /// <summary>
        /// Equality goes through Compare, an ordinal comparison, so "Wpa" and "wpa" differ.
        /// CompareOrdinal treats two nulls as equal.
        /// </summary>
        public static bool operator ==(SecurityType lhs, SecurityType rhs) { return (Compare(lhs, rhs) == 0); }
        public static bool operator !=(SecurityType lhs, SecurityType rhs) { return (Compare(lhs, rhs) != 0); }
        public override bool Equals(object obj) { return (obj is SecurityType) && (this == (SecurityType)obj); }
        /// <summary>
        /// Returns 0 for a null value, in line with the equality rule under which two null values
        /// are equal.
        /// </summary>
        public override int GetHashCode() { return (_value != null) ? _value.GetHashCode() : 0; }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            // An empty string is returned in place of null, although a null value already returned
            // the Invalid marker above.
            return (_value != null) ? _value : "";
        }

        static int Compare(SecurityType lhs, SecurityType rhs) { return string.CompareOrdinal(lhs._value, rhs._value); }

        #endregion
    }
[TypeConverter(typeof(IntegralValueObjectConverter<SignalQuality, int>))]
public struct SignalQuality{

 
        #region declaration

        public static readonly SignalQuality Invalid;
        static readonly string InvalidString = "<SignalQuality.Invalid>";
        /// <summary>
        /// The field is nullable, so Invalid (the default) holds null and stays apart from a
        /// constructed quality of 0.
        /// </summary>
        readonly int? _value;

        #endregion

        #region public

        public SignalQuality(int signalQualityPercent)
        {     
            // Accepts 0 through 100 inclusive: 100 passes, while 101 and -1 throw.
            if (signalQualityPercent < 0 || signalQualityPercent > 100)
            {                
                throw new ArgumentOutOfRangeException("must be a value from 0 to 100", "signalQualityPercent");
            }

            _value = signalQualityPercent;
        }
  
        /// <summary>
        /// Null, blank or non-numeric text throws before a value is stored. Text such as "75" is
        /// stored as 75.
        /// </summary>
        public SignalQuality(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            int i;

            if (false == int.TryParse(value, out i))
            {   
                throw new ArgumentOutOfRangeException("SignalQuality", value, "cp-wifi.internal.failure.metric-value-parse-error");
            }

            if (i < 0 && i > 100)
            {
                throw new ArgumentOutOfRangeException("SignalQuality", value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = i;
        }
     
        public static bool operator ==(SignalQuality lhs, SignalQuality rhs) { return (lhs._value == rhs._value); }
        public static bool operator !=(SignalQuality lhs, SignalQuality rhs) { return (false == (lhs == rhs)); }
        /// <summary>
        /// Returns -1 for Invalid, whose field is null, and the stored percentage otherwise.
        /// </summary>
        public static explicit operator int(SignalQuality signalQuality) { return (signalQuality._value == null) ? -1: (int)signalQuality._value; }
        public override bool Equals(object obj) { return (obj is SignalQuality) && (this == (SignalQuality)obj); }
        /// <summary>
        /// Nullable's GetHashCode gives 0 for a null field, so Invalid hashes like a quality of 0
        /// but still compares unequal to it.
        /// </summary>
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            // _value.Value is read only after the Invalid check, because reading it on a null
            // field would throw InvalidOperationException.
            return string.Format("{0}",_value.Value);
        }
        #endregion
    }
[TypeConverter(typeof(IntegralValueObjectConverter<SignalStrength, int>))]
public struct SignalStrength{

 
        #region declaration

        /// <summary>
        /// Invalid holds 0. Both constructors require a negative value, so 0 appears only as
        /// Invalid.
        /// </summary>
        public static readonly SignalStrength Invalid;
        static readonly string InvalidString = "<SignalStrength.Invalid>";
        readonly int _value;

        #endregion

        #region public

        public SignalStrength(int signalStrengthValue)
        {     
            // Readings must be negative: -67 is accepted, while 0 or any positive number throws.
            if (signalStrengthValue >= 0)
            {                
                throw new ArgumentOutOfRangeException("must be a value < 0", "signalStrengthValue");
            }

            _value = signalStrengthValue;
        }
  
        /// <summary>
        /// Text such as "-67" parses to -67 and is stored. "0" and "12" parse but are rejected by
        /// the negative check further down.
        /// </summary>
        public SignalStrength(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            int i;

            if (false == int.TryParse(value, out i))
            {   
                throw new ArgumentOutOfRangeException("SignalStrength", value, "cp-wifi.internal.failure.metric-value-parse-error");
            }

            if (i >= 0)
            {
                throw new ArgumentOutOfRangeException("SignalStrength", value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = i;
        }
     
        public static bool operator ==(SignalStrength lhs, SignalStrength rhs) { return (lhs._value == rhs._value); }
        public static bool operator !=(SignalStrength lhs, SignalStrength rhs) { return (false == (lhs == rhs)); }
        public static explicit operator int(SignalStrength signalStrength ) { return signalStrength._value; }
        public override bool Equals(object obj) { return (obj is SignalStrength) && (this == (SignalStrength)obj); }
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            return string.Format("{0}",_value);
        }
        #endregion
    }
[TypeConverter(typeof(StringValueObjectConverter<Ssid>))]
public struct Ssid{

 
        #region declaration

        /// <summary>
        /// Invalid holds null. The constructor rejects null and blank text, so no constructed Ssid
        /// equals it.
        /// </summary>
        public static readonly Ssid Invalid;
        static readonly string InvalidString = "<Ssid.Invalid>";
        readonly string _value;

        #endregion

        #region public

        /// <summary>
        /// Stores the text exactly as given, with no trimming, so " home" and "home" are different
        /// SSIDs.
        /// </summary>
        public Ssid(string value) {


            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = value;


        }
     
        /// <summary>
        /// Comparison is ordinal and case-sensitive, so "Home" and "home" are not equal.
        /// </summary>
        public static bool operator ==(Ssid lhs, Ssid rhs) { return (Compare(lhs, rhs) == 0); }
        public static bool operator !=(Ssid lhs, Ssid rhs) { return (Compare(lhs, rhs) != 0); }
        public override bool Equals(object obj) { return (obj is Ssid) && (this == (Ssid)obj); }
        /// <summary>
        /// Returns 0 for a null value, which only Invalid can hold.
        /// </summary>
        public override int GetHashCode() { return (_value != null) ? _value.GetHashCode() : 0; }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            return (_value != null) ? _value : "";
        }

        static int Compare(Ssid lhs, Ssid rhs) { return string.CompareOrdinal(lhs._value, rhs._value); }

        #endregion
    }
[TypeConverter(typeof(IntegralValueObjectConverter<TransmitRate, float>))]
public struct TransmitRate{

 
        #region declaration

        /// <summary>
        /// Invalid holds 0.0f, and both constructors require a rate above zero.
        /// </summary>
        public static readonly TransmitRate Invalid;
        static readonly string InvalidString = "<TransmitRate.Invalid>";
        readonly float _value;

        #endregion

        #region public

        public TransmitRate(float transmitRateMbitsPerSec)
        {     
            // 0.0f, -0.0f and negative rates all satisfy this test and throw. A rate such as 54.0f
            // is stored.
            if (transmitRateMbitsPerSec <= 0.0f)
            {                
                throw new ArgumentOutOfRangeException("must be a value > 0.0f", "transmitRateMbitsPerSec");
            }

            _value = transmitRateMbitsPerSec;
        }
  
        public TransmitRate(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            float i;

            // float.TryParse uses the current culture's number format, so the decimal separator in
            // text like "54.5" must match that culture.
            if (false == float.TryParse(value, out i))
            {   
                throw new ArgumentOutOfRangeException("TransmitRate", value, "cp-wifi.internal.failure.metric-value-parse-error");
            }

            if (i <= 0.0f)
            {
                throw new ArgumentOutOfRangeException("TransmitRate", value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = i;
        }
     
        /// <summary>
        /// Compares the floats with ==, so "54" and "54.0" give equal rates because both parse to
        /// 54.
        /// </summary>
        public static bool operator ==(TransmitRate lhs, TransmitRate rhs) { return (lhs._value == rhs._value); }
        public static bool operator !=(TransmitRate lhs, TransmitRate rhs) { return (false == (lhs == rhs)); }
        public static explicit operator float(TransmitRate transmitRate ) { return transmitRate._value; }
        public override bool Equals(object obj) { return (obj is TransmitRate) && (this == (TransmitRate)obj); }
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            // string.Format also uses the current culture, so the printed decimal separator
            // follows it.
            return string.Format("{0}",_value);
        }
        #endregion
    }
[TypeConverter(typeof(IntegralValueObjectConverter<TransmittedBytes, ulong>))]
public struct TransmittedBytes{

 
        #region declaration

        /// <summary>
        /// Invalid holds 0. Both constructors reject 0, so a count of zero appears only as Invalid.
        /// </summary>
        public static readonly TransmittedBytes Invalid;
        static readonly string InvalidString = "<TransmittedBytes.Invalid>";
        readonly ulong _value;

        #endregion

        #region public

        public TransmittedBytes(ulong transmittedByteCount)
        {     
            // A ulong cannot be negative, so zero is the only value this check turns away.
            if (transmittedByteCount == 0)
            {                
                throw new ArgumentOutOfRangeException("must be a value > 0", "transmittedByteCount");
            }

            _value = transmittedByteCount;
        }
  
        public TransmittedBytes(string value)
        {    
            if (value == null)
            {
                throw new ArgumentNullException("value", "cp-wifi.internal.failure.metric-null");
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("value", "cp-wifi.internal.failure.metric-value-invalid");
            }

            ulong i;

            // ulong.TryParse fails on negative text such as "-1" and on values above
            // ulong.MaxValue, and those throw the parse-error key. "0" parses and is caught by the
            // next check.
            if (false == ulong.TryParse(value, out i))
            {   
                throw new ArgumentOutOfRangeException("TransmittedBytes", value, "cp-wifi.internal.failure.metric-value-parse-error");
            }

            if (i <= 0)
            {
                throw new ArgumentOutOfRangeException("TransmittedBytes", value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = i;
        }
     
        public static bool operator ==(TransmittedBytes lhs, TransmittedBytes rhs) { return (lhs._value == rhs._value); }
        public static bool operator !=(TransmittedBytes lhs, TransmittedBytes rhs) { return (false == (lhs == rhs)); }
        /// <summary>
        /// Returns the raw count, which is 0 for Invalid.
        /// </summary>
        public static explicit operator ulong (TransmittedBytes transmittedBytes ) { return transmittedBytes._value; }
        public override bool Equals(object obj) { return (obj is TransmittedBytes) && (this == (TransmittedBytes)obj); }
        public override int GetHashCode() { return _value.GetHashCode(); }
        public override string ToString()
        {
            if (this == Invalid)
            {
                return InvalidString;
            }

            return string.Format("{0}",_value);
        }
        #endregion
    }
}
