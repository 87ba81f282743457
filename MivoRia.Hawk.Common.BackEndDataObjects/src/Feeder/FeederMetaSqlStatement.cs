namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Command timeouts (seconds) for the feeders' meta-database statements.
    /// </summary>
    public static class FeederMetaSqlStatement
    {
        /// <summary>
        /// Default timeout of small (single-table, keyed) statements.
        /// </summary>
        public const int SqlCommandTimeoutDefaultSm = 60;
    }
}
