namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// How a monitor session holds its resources. WebDriverSessionBase only runs its finalizer for
  /// <see cref="HasUnmanagedResources"/>.
  /// </summary>
  public enum ResourceManagementStrategy
  {
    None,
    Managed,
    HasUnmanagedResources,
    Immediate,
    Release,
    Sync,
    AlwaysDisconnected,
    DisposeAfterTestRun,
    FreeTestResources,
    LimitConcurrency,
    MaintainOnlyDuringTestProcessing
  }
}
