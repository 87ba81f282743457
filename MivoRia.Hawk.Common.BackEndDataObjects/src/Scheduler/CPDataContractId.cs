namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Data-contract keys ([CPDataContract]) named by the scheduler records; each key is unique
    /// across the contracts.
    /// </summary>
    public static class CPDataContractId
    {
        /// <summary>Beside the license response's 14.</summary>
        public const ushort SyntheticAgentLicenseRequest = 13;
    }
}
