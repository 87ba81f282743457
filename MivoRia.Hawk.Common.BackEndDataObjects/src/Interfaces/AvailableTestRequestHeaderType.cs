namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Request header types a test adds to its own requests; the ids are AvailableRequestHeaderType ids
    /// (FeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId).
    /// </summary>
    public enum AvailableTestRequestHeaderType : byte
    {
        /// <summary>
        /// A named header sent with the test's web requests.
        /// </summary>
        WebEntity = (byte)AvailableRequestHeaderType.Custom
    }
}
