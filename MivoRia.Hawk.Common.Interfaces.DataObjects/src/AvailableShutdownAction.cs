namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableShutdownAction
    {
        None = 0,
        Restart = 1,
        Shutdown = 2,
        // names used by the Hawk synthetic library (009)
        ShutdownNow = Shutdown
    }
}
