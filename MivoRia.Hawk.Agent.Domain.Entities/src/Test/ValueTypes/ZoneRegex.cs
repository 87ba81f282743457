/*
 * Holds a zone pattern, its regex flag and a marker saying whether the pattern is a regular
 * expression, in a struct whose setters are private, so values are fixed at construction. Equality
 * compares all three fields. ToString writes the fields as comma-separated text, or a fixed marker
 * for the default value. A type converter is attached to the struct.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Internal.TypeConverters;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using System;
using System.ComponentModel;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.ValueTypes
{
    [TypeConverter(typeof(ZoneRegexTypeConverter))]
    public struct ZoneRegex
    {
        #region Public Static Properties

        /// <summary>
        /// Invalid is simply the default struct: false, a null pattern and the flag's zero value.
        /// Any ZoneRegex built from those same three values is therefore equal to Invalid.
        /// </summary>
        public static readonly ZoneRegex Invalid = new ZoneRegex();

        #endregion Public Static Properties

        #region Private Static Fields

        private static readonly string InvalidString = "<ZoneRegex.Invalid>";

        #endregion Private Static Fields

        #region Public Properties

        public bool IsPatternRegex { get; private set; }

        public string Pattern { get; private set; }

        public AvailableRegexFlag Flag { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ZoneRegex(string pattern, AvailableRegexFlag flag, bool isPatternRegex)
        {
            IsPatternRegex = isPatternRegex;
            Pattern = pattern;
            Flag = flag;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// A boxed value of any other type returns false. Otherwise the comparison is handed to the
        /// == operator.
        /// </summary>
        public override bool Equals(object obj) => obj is ZoneRegex && (ZoneRegex)obj == this;

        /// <summary>
        /// XORs the three field hashes, with a null pattern contributing zero, so equal values
        /// always produce equal hashes.
        /// </summary>
        public override int GetHashCode() =>
            IsPatternRegex.GetHashCode() ^
            (Pattern?.GetHashCode() ?? 0) ^
            Flag.GetHashCode();

        public override string ToString()
        {
            // This check runs first, so the default value prints the marker text instead of
            // 0,"",0.
            if (this == Invalid)
                return InvalidString;

            // For example, a regex pattern abc with flag value 2 gives 1,"abc",2, and a non-regex
            // pattern gives 0 as its first field.
            return $"{Convert.ToInt32(IsPatternRegex)},\"{Pattern}\",{(int)Flag}";
        }

        #endregion Public Methods

        #region Public Operators

        public static bool operator ==(ZoneRegex v1, ZoneRegex v2) =>
            v1.IsPatternRegex == v2.IsPatternRegex &&
            v1.Pattern == v2.Pattern &&
            v1.Flag == v2.Flag;

        public static bool operator !=(ZoneRegex v1, ZoneRegex v2) =>
            !(v1 == v2);

        #endregion Public Operators
    }
    
}
