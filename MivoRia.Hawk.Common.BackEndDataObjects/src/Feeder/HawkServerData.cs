namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Version numbers shared by the server-side feeder records.
    /// </summary>
    public static class HawkServerData
    {
        /// <summary>
        /// Last base version (release 15.09) whose records still carry the server-only members;
        /// records of later base versions leave them out.
        /// </summary>
        public const byte BaseVersionNumber1509_15 = 3;
    }
}
