/*
 * Names eight case and character-set modes numbered 0 to 7, then maps many extra spellings onto
 * those same numbers, so any of those spellings parses to one of the eight values.
 */
namespace MivoRia.Common.Core.Randomize
{
    public enum RandomizeStringCase
    {
        Any,
        Upper,
        Lower,
        AnyWithSpaces,
        UpperWithSpaces,
        LowerWithSpaces,
        UpperHex,
        LowerHex,
        /// <summary>
        /// An alias shares its target's value, so a switch can list only one name per value, since
        /// two equal case labels do not compile. ToString or Enum.GetName on such a value may
        /// return any name that shares it, for example Mixed or Default instead of Any.
        /// </summary>
        Mixed = Any, // spellings used by callers
        MixedCase = Any,
        Mix = Any,
        Random = Any,
        AsIs = Any,
        None = Any,
        InitialCase = Any,
        CapitalizedWords = AnyWithSpaces,
        Lowercase = Lower,
        LowerAndUpper = Any,
        InvariantCulture = Any,
        // names used by the back-end data objects for the values above
        STUPPER = Upper, UPPERCASE = Upper, UpperCase = Upper, Uppercase = Upper, upper = Upper,
        LowerCase = Lower, LowerCaseOnly = Lower, LowerAndNumbers = Lower, LowerWithHyphens = Lower, MonoCase = Lower,
        AllCaseSensitive = Any, AllCharacters = Any, AllowLower = Any, AnyCase = Any, AnyRandom = Any, Both = Any, BothLower = Any, Camel = Any,
        CamelCase = Any, CapitalCamelCase = Any, Capitalize = Any, Capitalized = Any, CaptilizeEachWord = Any, CaseInsensitive = Any, Clamp = Any,
        Default = Any, Digit = Any, First = Any, FirstAndRestLow = Any, FirstLetter = Any, FirstLetterUppercase = Any, FirstUpper = Any,
        Forward = Any, Hybrid = Any, LowerAlphaUpperFirst = Any, LowerCamelCase = Any, LowerFirstLetterUpperRest = Any, MixedWordCase = Any,
        Mixture = Any, NoPreference = Any, Normal = Any, Proper = Any, UpperAndLowerCase = Any, UpperAndLower = Any, UpperLower = Any, UpperOrLowerCase = Any,
        WordStart = Any,
        NaturalEnglishSentence = AnyWithSpaces, Sentence = AnyWithSpaces, Title = AnyWithSpaces, TitleCase = AnyWithSpaces,
    }
}
