namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Root is the main requested host; Child is a host reached from it, selected by regex.
    /// </summary>
    internal enum HostLevel
    {
        Root ,
        Child,

        /// <summary>
        /// Names of the state machine and the policy defaults: the first hop of a top-level request (and the
        /// target by default) reads Root headers; redirects and child requests read Child headers.
        /// </summary>
        Primary = Root,
        Secondary = Child,
        Target = Root
    }
}
