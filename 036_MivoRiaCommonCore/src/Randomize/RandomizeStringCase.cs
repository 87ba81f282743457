namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// Unnumbered, so values follow declaration order starting with Any = 0.
    /// </summary>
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
    }
}
