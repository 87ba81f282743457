namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The Type of Post Format - the format that ultimately will be posted to the endpoint
    /// </summary>
    public enum AvailableApiPostFormatType
    {
        /// <summary>
        /// Explicit values keep stored format ids stable. Csv was given 4, after Custom.
        /// </summary>
        None = 0,

        Json = 1,

        Xml = 2,

        Custom = 3,

        Csv = 4
    }
}
