namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Run frequencies of the feeds a synthetic node downloads.
    /// </summary>
    public static class FeederSyntheticJob
    {
        /// <summary>The host-collection blacklist: every 5 minutes, as the content-zone feed.</summary>
        public const int RunFreqSecHostCollectionBlacklist = 300;
    }
}
