namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// Explicit values fix each set's number independent of declaration order. Only the hex and
    /// alphanumeric sets include digits, and only the WithSpaces sets include spaces.
    /// </summary>
    public enum RandomizeCharSet
    {
        /// <summary>
        /// A-Z, a-z ONLY
        /// </summary>
        AnyAlphabetic = 0,
        /// <summary>
        /// A-Z
        /// </summary>
        UpperAlphabetic = 1,
        /// <summary>
        /// a-z
        /// </summary>
        LowerAlphabetic = 2,
        /// <summary>
        /// A-Z, a-z AND spaces
        /// </summary>
        AnyAlphabeticWithSpaces = 3,
        /// <summary>
        /// A-Z AND spaces
        /// </summary>
        UpperAlphabeticWithSpaces = 4,
        /// <summary>
        /// a-z AND spaces
        /// </summary>
        LowerAlphabeticWithSpaces = 5,
        /// <summary>
        /// A-F and 0-9 ONLY
        /// </summary>
        UpperHex = 6,
        /// <summary>
        /// a-f and 0-9 ONLY
        /// </summary>
        LowerHex = 7,
        /// <summary>
        /// A-Z, a-z AND 0-9 ONLY
        /// </summary>
        AnyAlphaNumeric = 8,
        /// <summary>
        /// A-Z AND 0-9 ONLY
        /// </summary>
        UpperAlphaNumeric = 9,
        /// <summary>
        /// a-z AND 0-9 ONLY
        /// </summary>
        LowerAlphaNumeric = 10,
        /// <summary>
        /// Numeric ONLY
        /// </summary>
        Numeric = 11
    }
}
