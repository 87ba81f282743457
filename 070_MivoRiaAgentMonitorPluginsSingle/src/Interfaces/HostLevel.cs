namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Root is the main requested host; Child is a host reached from it, selected by regex.
    /// </summary>
    internal enum HostLevel
    {
        Root ,
        Child
    }
}
