namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
    /// <summary>
    /// The synthetic node service (cpsns) that this API serves.
    /// </summary>
    public static class HawkSyntheticNodeService
    {
        /// <summary>
        /// The process name to look the service up by. On Linux it is null: the service is found
        /// through its pid file (Constants.SnsLockFile), see OsDependentWork.GetProcessesByName.
        /// </summary>
        public static string ProcessName()
        {
            return null;
        }
    }
}
