using System.Linq;

namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// Random English-letter strings in the given case (optionally with spaces, or hex digits).
    /// </summary>
    public class EnglishStringRandomizeParameter : RandomizeParameter
    {
        /// <summary>Strings of 1 to 32 letters.</summary>
        public EnglishStringRandomizeParameter(string name)
            : this(name, 1, 32)
        {
        }

        /// <summary>
        /// Fixed length: the start and end of the range are both fixedStringLength, and letters of
        /// either case are used.
        /// </summary>
        public EnglishStringRandomizeParameter(string name, int fixedStringLength)
            : this(name, RandomizeStringCase.Any, fixedStringLength, fixedStringLength)
        {
        }

        public EnglishStringRandomizeParameter(string name, RandomizeStringCase stringCase, int fixedStringLength)
            : this(name, stringCase, fixedStringLength, fixedStringLength)
        {
        }

        public EnglishStringRandomizeParameter(string name, int stringLengthRangeStart, int stringLengthRangeEnd)
            : this(name, RandomizeStringCase.Any, stringLengthRangeStart, stringLengthRangeEnd)
        {
        }

        public EnglishStringRandomizeParameter(string name, RandomizeStringCase stringCase, int stringLengthRangeStart, int stringLengthRangeEnd)
            : base(name, GetChars(stringCase, false), stringLengthRangeStart, stringLengthRangeEnd)
        {
            StringCase = stringCase;
        }

        protected EnglishStringRandomizeParameter(string name, char[] chars, int stringLengthRangeStart, int stringLengthRangeEnd)
            : base(name, chars, stringLengthRangeStart, stringLengthRangeEnd)
        {
        }

        public RandomizeStringCase StringCase { get; }

        /// <summary>
        /// Builds the pool the strings are drawn from. The space variants add two space entries, so
        /// a space sits in the pool twice. Example sizes: Upper 26, Any 52, AnyWithSpaces 54, Any
        /// with digits 62.
        /// </summary>
        internal static char[] GetChars(RandomizeStringCase stringCase, bool withDigits)
        {
            const string upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ", lower = "abcdefghijklmnopqrstuvwxyz", digits = "0123456789";
            string chars;
            switch (stringCase)
            {
                case RandomizeStringCase.Upper: chars = upper; break;
                case RandomizeStringCase.Lower: chars = lower; break;
                case RandomizeStringCase.AnyWithSpaces: chars = upper + lower + "  "; break;
                case RandomizeStringCase.UpperWithSpaces: chars = upper + "  "; break;
                case RandomizeStringCase.LowerWithSpaces: chars = lower + "  "; break;
                // The hex cases return before the digits step, so withDigits has no effect and the
                // pool is always 16 characters.
                case RandomizeStringCase.UpperHex: return (digits + "ABCDEF").ToCharArray();
                case RandomizeStringCase.LowerHex: return (digits + "abcdef").ToCharArray();
                // Any, and any value not listed above, gets both cases: 52 letters.
                default: chars = upper + lower; break;
            }
            return (withDigits ? chars + digits : chars).ToCharArray();
        }
    }

    /// <summary>
    /// Random strings of letters and digits in the given case.
    /// </summary>
    public class AlphaNumericStringRandomizeParameter : EnglishStringRandomizeParameter
    {
        /// <summary>
        /// Goes through the protected base constructor so the pool comes from GetChars with digits;
        /// for example, Lower gives 36 characters.
        /// </summary>
        public AlphaNumericStringRandomizeParameter(string name, RandomizeStringCase stringCase, int stringLengthRangeStart, int stringLengthRangeEnd)
            : base(name, GetChars(stringCase, true), stringLengthRangeStart, stringLengthRangeEnd)
        {
        }

        public AlphaNumericStringRandomizeParameter(string name, int stringLengthRangeStart, int stringLengthRangeEnd)
            : this(name, RandomizeStringCase.Any, stringLengthRangeStart, stringLengthRangeEnd)
        {
        }
    }

    /// <summary>
    /// Random URLs: UrlFormat filled with "s" (secure) or nothing, a lower-case host part and a path part.
    /// </summary>
    public class UrlStringRandomizeParameter : EnglishStringRandomizeParameter
    {
        public const string UrlFormat = "http{0}://www.{1}.example/{2}";

        /// <summary>
        /// The length range and character pool come from the Any-case base constructor; the secure
        /// flags are only stored here.
        /// </summary>
        public UrlStringRandomizeParameter(string name, bool isSecure, int stringLengthRangeStart, int stringLengthRangeEnd, bool randomizeIsSecure = false)
            : base(name, RandomizeStringCase.Any, stringLengthRangeStart, stringLengthRangeEnd)
        {
            IsSecure = isSecure;
            RandomizeIsSecure = randomizeIsSecure;
        }

        public bool IsSecure { get; }
        public bool RandomizeIsSecure { get; }
    }

    internal static class RandomizeRangeConstants
    {
        public const int ValueZero = 0;
        public const int ValueOne = 1;
        public const bool ValueNo = false;
        public const bool ValueYes = true;
        public const char CharInvalid = '\0';
    }

    internal static class RandomConstants
    {
        public const string StringPeriod = ".";
        public const byte MinVal = 0;
        public const byte IPv4Bytes = 4;
        public const byte IPv6Bytes = 16;
        public const int IPv4OctetMax = 255;
        public const int IntMaxValue = int.MaxValue;
        public const int OneInt = 1;
        public const long LongMinValue = long.MinValue;
        public const double OneDouble = 1.0;
    }

    internal static class RandomizeBooleanConstants
    {
        public const long ValueOneLong = 1L;
        public const long ValueZero = 0L;
        public const bool ValueTrue = true;
    }

    internal static class RandomizeIntegralConstants
    {
        public const int Zero = 0;
        public const int One = 1;
    }

    /// <summary>
    /// Feature names of System.Reflection.ObfuscationAttribute used on members.
    /// </summary>
    internal static class ObfuscationConstants
    {
        public const string PerMethodRenaming = "renaming";
    }
}

namespace MivoRia.Common.Core.Randomize
{
    using System.Collections.Generic;

    public static class RandomizeObjectExtensions
    {
        /// <summary>
        /// A new T filled with random data (IRandomize.Randomize with the given parameters).
        /// </summary>
        public static T RandomizeObject<T>(this IDictionary<string, RandomizeParameter> parameters) where T : IRandomize, new()
        {
            // T's Randomize decides how a missing key or a null dictionary is handled; the
            // dictionary is passed on as given.
            var item = new T();
            item.Randomize(parameters);
            return item;
        }
    }
}

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// protobuf-net type model contexts named by CPDataContractAttribute.ProtoContractContext.
    /// </summary>
    public static class CPProtoBufContext
    {
        public const string Internal = "Internal";
    }
}
