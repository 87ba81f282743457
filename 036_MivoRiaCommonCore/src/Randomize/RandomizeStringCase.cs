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
        Mixed = Any // spelling used by callers
    }
}
