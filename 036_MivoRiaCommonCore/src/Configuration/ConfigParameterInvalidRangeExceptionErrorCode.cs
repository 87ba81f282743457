namespace MivoRia.Common.Core.Configuration
{
    /// <summary>
    /// Reasons a configuration parameter failed a range or length check.
    /// </summary>
    public enum ConfigParameterInvalidRangeExceptionErrorCode
    {
        InvalidRange,   // The parameter value is not within valid range
        LengthTooLong,  // Parameter length greater than expected
        /// <summary>
        /// A null string and an empty string share one code.
        /// </summary>
        NullOrZeroLengthString
    };
}
