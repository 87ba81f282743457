namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableShutdownAction
    {
        None = 0,
        Restart = 1,
        Shutdown = 2,
    }
}
