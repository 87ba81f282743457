using System;
using System.Threading;

using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor {
  /// <inheritdoc />
  /// <remarks>
  /// The default implementation of <see cref="ITestMonitor"/>.
  /// </remarks>
  public class GeneralMonitorPlugin : ITestMonitor {
    /// <summary>
    ///   A <see cref="string"/> containing the Mivoria General Command-Line
    ///   Tool Monitor's Name.
    /// </summary>
    public const string MonitorName = "Mivoria General Command-Line Tool Monitor";

    #region Properties

    /// <summary>
    ///   <para>
    ///     A <see cref="IGmCommandExecutorSessionFactory"/> that determines what
    ///     to implement a <see cref="ICommandExecutorSession" />.
    ///   </para>
    /// </summary>
    internal virtual IGmCommandExecutorSessionFactory CommandExecutorSessionFactory {
      // Both factory properties return the same GmObjectFactory instance, which stays null until
      // Initialize runs, so CreateTestSession before Initialize throws NullReferenceException.
      get { return _objectFactory; }
    }

    /// <summary>
    ///   <para>
    ///     A <see cref="ICtmMetadataManagerFactory"/> that determines what
    ///     to implement a <see cref="ICtmMetadataManager" />.
    ///   </para>
    /// </summary>
    internal virtual ICtmMetadataManagerFactory MetadataManagerFactory {
      get { return _objectFactory; }
    }

    /// <inheritdoc />
    string ITestMonitor.Name => MonitorName;

    /// <summary>
    ///     Provides supported by the plugin schemes that can be provided by all
    ///     the existing CLI monitors.
    /// <para>
    ///     This property provides supported by the plugin schemes that can
    ///     be provided by all the existing CLI monitors. Includes scheme id
    ///     provided by the CLI monitor, which are functional on the machine
    ///     (e.g., identified third-party tools were either installed or
    ///     configured as wer).
    /// </para>
    /// </summary>
    string[] ITestMonitor.SchemeIds => _ctmMetadataManager.SupportedSchemeIds;

    #endregion Properties

    #region Methods

    /// <inheritdoc />
    void ITestMonitor.Initialize(ITestMonitorHostContext hostContext) {
      if (hostContext == null) {
        throw new ArgumentNullException(nameof(hostContext));
      }

      // The cast throws InvalidCastException if the host passes a context that does not also
      // implement ITestMonitorHostContext2; the null check above only covers a null argument.
      this.CreateObjectFactory((ITestMonitorHostContext2)hostContext); // DI

      // Must follow CreateObjectFactory because MetadataManagerFactory reads the factory just
      // assigned. Discovery runs once here, so SchemeIds reflects the folders as they were at
      // initialization.
      DiscoverMonitors();
    }

    /// <inheritdoc/>
    ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken) =>
      CommandExecutorSessionFactory.Create(cancellationToken);

    /// <summary>
    /// <para>
    /// Discover all the CLI base monitors that are supported to run.
    /// Creates a dictionary of <see cref="ICtmMetadata"/> using evaluated
    /// information.
    /// </para>
    /// </summary>
    private void DiscoverMonitors() {
      // Creating the manager performs the whole discovery inside its constructor, so a
      // FatalPluginMonitorException from enumerating the base location surfaces from Initialize.
      _ctmMetadataManager = MetadataManagerFactory.Create();
    }

    /// <summary>
    ///   Create an object factory with which to create
    ///   dependency-injected objects.
    /// </summary>
    /// <param name="hostContext">
    ///   The context within which the plugin is operating.
    /// </param>
    private void CreateObjectFactory(ITestMonitorHostContext2 hostContext) => 
      _objectFactory = new GmObjectFactory(hostContext, fileSystem: null);

    /// <summary>
    /// <para>
    /// CTM Metadata manager  to help discover CTMs in the system.
    /// </para>
    /// </summary>
    private ICtmMetadataManager _ctmMetadataManager;

    /// <summary>
    ///   <para>
    ///     A <see cref="GmObjectFactory"/> instance for creating
    ///     dependency-injected objects.
    ///   </para>
    /// </summary>
    private GmObjectFactory _objectFactory;

    #endregion Methods
  }
}
