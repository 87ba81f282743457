/*
 * Builds the objects the general CLI test monitor uses, implementing each creation interface
 * explicitly so that callers reach only the interface they ask for. The constructor fixes the host
 * context and file system, then creates the monitor context and the global policy in that order,
 * because the policy reads configuration through the context. The context, global policy, metadata
 * manager, metadata validator and test data serializer are cached in fields and shared by all
 * callers; the other products are new on each call. A cancellation token stored when a command
 * executor session is created is later passed to each test session the factory builds.
 */
#region

using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading;

using MivoRia.Agent.Diagnostics.CpuUsageProbe;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.DummyEntities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.LogDecorator;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using IProcessRunner = MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces.IProcessRunner;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Factories;

/// <summary>
///     Object factory to build general monitor specific objects.
/// </summary>
internal class GmObjectFactory : ICtmComponentFactory, ICtmComponentJsonConverterFactory,
    ICtmManifestFileValidatorFactory, ICtmManifestReaderFactory, ICtmMetadataManagerFactory,
    ICtmMetadataValidatorFactory,
    IGeneralMonitorContextFactory, IGeneralMonitorTestSessionFactory, IGmCommandExecutorSessionFactory,
    IGmGlobalPolicyFactory, IGmHarmonyTypeConverterFactory,
    IGmJsonSerializerSettingsFactory, IGmProcessRunnerFactory, IGmTestExecutorFactory, IGmTestMonitorPolicyFactory,
    IGmTestProcessorFactory,
    IGmTestSessionPolicyFactory, ILoggerServicesFactory, IMetricItemFactory, IMetricItemJsonConverterFactory,
    IMonitorTestResultsFactory,
    IMonitorTestResultsJsonConverterFactory, IStepResultsFactory, IStepResultsJsonConverterFactory,
    IStringObjectDictionaryJsonConverterFactory, ITestDataSerializerFactory, ITestPolicyValidatorFactory,
    ITestResultValidatorFactory,
    IPageResultJsonConverterFactory, IPageResultFactory, IHttpMethodJsonConverterFactory, IIPAddressJsonConverterFactory,
    IEncodedDataBufferJsonConverterFactory
{
    /// <summary>
    /// fileSystem defaults to the real System.IO.Abstractions FileSystem; any IFileSystem passed in
    /// is instead used by every product here that takes one.
    /// </summary>
    public GmObjectFactory(ITestMonitorHostContext2 hostContext, IFileSystem? fileSystem = null)
    {
        _hostContext = hostContext ?? throw new ArgumentNullException(nameof(hostContext));
        _fileSystem = fileSystem ?? new FileSystem();

        // Must run before the global policy line, because GmGlobalPolicy reads configuration
        // through _gmContext; _gmContext is still null here, so the factory method's ??= builds
        // it.
        _gmContext = ((IGeneralMonitorContextFactory)this).Create();
        _globalPolicies = ((IGmGlobalPolicyFactory)this).Create();

        // Set last, which is enough because the security helper is read only when the metadata
        // validator is first created, after construction.
        _securityHelper = new SecurityHelper(_fileSystem);
    }

    #region ICtmComponentFactory Members

    ICtmComponent ICtmComponentFactory.Create()
    {
        return new CtmComponent();
    }

    #endregion

    #region ICtmComponentJsonConverterFactory Members

    /// <summary>
    /// Returns a new converter on each call and hands it this factory, the same pattern the other
    /// CustomCreationConverter factories here follow.
    /// </summary>
    CustomCreationConverter<ICtmComponent> ICtmComponentJsonConverterFactory.Create()
    {
        return new CtmComponentJsonConverter(this);
    }

    #endregion

    #region ICtmManifestFileValidatorFactory Members

    ICtmManifestFileValidator ICtmManifestFileValidatorFactory.Create()
    {
        return new DummyCtmManifestFileValidator();
    }

    #endregion

    #region ICtmManifestReaderFactory Members

    /// <summary>
    /// Returns a new reader on each call. Within this factory only the metadata manager creation
    /// calls it, and only while the cached manager is still unbuilt.
    /// </summary>
    ICtmManifestReader ICtmManifestReaderFactory.Create()
    {
        return new CtmManifestReader(
            ((ICtmManifestFileValidatorFactory)this).Create(),
            ((IGmJsonSerializerSettingsFactory)this).Create(),
            _gmContext.LoggerServices, _fileSystem);
    }

    #endregion

    #region ICtmMetadataManagerFactory Members

    /// <summary>
    /// The validator passed in is the cached one, so the manager and each test session work with
    /// the same validator instance.
    /// </summary>
    ICtmMetadataManager ICtmMetadataManagerFactory.Create()
    {
        // Cached, so every caller shares one metadata manager, including the test executor.
        _ctmMetadataManager ??= new CtmMetadataManager(
                ((ICtmMetadataValidatorFactory)this).Create(),
                ((ICtmManifestReaderFactory)this).Create(),
                _globalPolicies,
                _gmContext.LoggerServices, _fileSystem);

        return _ctmMetadataManager;
    }

    #endregion

    #region ICtmMetadataValidatorFactory Members

    ICtmMetadataValidator ICtmMetadataValidatorFactory.Create()
    {
        // Cached because both the metadata manager and the test session request a validator. The
        // first call captures _securityHelper, which the constructor has already set.
        _ctmMetadataValidator ??= new CtmMetadataValidator(_globalPolicies, _gmContext.LoggerServices,
            _securityHelper, _fileSystem);

        return _ctmMetadataValidator;
    }

    #endregion

    #region IEncodedDataBufferJsonConverterFactory Members

    JsonConverter<Domain.DataTypes.EncodedDataBuffer> IEncodedDataBufferJsonConverterFactory.Create()
    {
        // Returns a new converter on each call, logging through the monitor context's logger.
        return new EncodedDataBufferJsonConverter2(_gmContext.LoggerServices);
    }

    #endregion

    #region IGeneralMonitorContextFactory Members

    IGeneralMonitorContext IGeneralMonitorContextFactory.Create()
    {
        // The ??= makes the constructor's call the only one that builds a context; every later
        // call returns that same instance.
        _gmContext ??= new GeneralMonitorContext(_hostContext);

        return _gmContext;
    }

    #endregion

    #region IGeneralMonitorTestSessionFactory Members

    IWebDriverSession IGeneralMonitorTestSessionFactory.Create()
    {
        // The factory itself fills two parameter positions. The token passed is whatever the
        // latest command executor session creation stored; if none ran yet, it is the default
        // token, which never cancels.
        return new GeneralMonitorTestSession(
            this,
            ((IGmTestMonitorPolicyFactory)this).Create(),
            ((IGmTestProcessorFactory)this).Create(),
            ((ICtmMetadataManagerFactory)this).Create(),
            ((ICtmMetadataValidatorFactory)this).Create(),
            _globalPolicies, _gmContext, this, _cancellationToken);
    }

    #endregion

    #region IGmCommandExecutorSessionFactory Members

    ICommandExecutorSession IGmCommandExecutorSessionFactory.Create(CancellationToken cancellationToken)
    {
        // The token is stored rather than passed on, so it reaches only test sessions created
        // after this call; each new call overwrites it for later sessions.
        _cancellationToken = cancellationToken;

        return new GmCommandExecutorSession(this);
    }

    #endregion

    #region IGmGlobalPolicyFactory Members

    IGmGlobalPolicy IGmGlobalPolicyFactory.Create()
    {
        // Reads configuration through _gmContext, so the context must already exist; the
        // constructor ensures this by building it first.
        _globalPolicies ??= new GmGlobalPolicy(_gmContext.HostContext.Configuration);

        return _globalPolicies;
    }

    #endregion

    #region IGmHarmonyTypeConverterFactory Members

    IGmHarmonyTypeConverter IGmHarmonyTypeConverterFactory.Create()
    {
        return new GmHarmonyTypeConverter();
    }

    #endregion

    #region IGmJsonSerializerSettingsFactory Members

    /// <summary>
    /// Returns a fresh settings object on each call, with the factory passed for all nine
    /// parameters. The cached serializer keeps the settings it received on its first creation.
    /// </summary>
    IGmJsonSerializerSettings IGmJsonSerializerSettingsFactory.Create()
    {
        return new GmJsonSerializerSettings(this, this, this, this, this, this, this, this, this);
    }

    #endregion

    #region IGmProcessRunnerFactory Members

    IGmProcessRunner IGmProcessRunnerFactory.Create(ILoggerServices loggerServices)
    {
        // A null logger is rejected before any probe or runner is built.
        if (loggerServices == null)
        {
            throw new ArgumentNullException(nameof(loggerServices));
        }

        // Each runner gets its own CPU probe, built over the Linux CPU time reader and child
        // process waiter; the first constructor argument is passed as null.
        return new GmProcessRunner(null, loggerServices, new CTMCpuProbe(new LinuxCpuTimeReader(), new LinuxChildProcessWaiter()));
    }

    #endregion

    #region IGmTestExecutorFactory Members

    /// <summary>
    /// Returns a new executor on each call. The test data serializer and metadata manager it
    /// receives are the shared cached ones, while the policy validator is new.
    /// </summary>
    IGmTestExecutor IGmTestExecutorFactory.Create()
    {
        // Takes the metadata manager from its factory, which returns the shared cached instance.
        return new GmTestExecutor(
            ((ITestDataSerializerFactory)this).Create(), ((ICtmMetadataManagerFactory)this).Create(), this, _fileSystem,
            ((ITestPolicyValidatorFactory)this).Create(), _globalPolicies);
    }

    #endregion

    #region IGmTestMonitorPolicyFactory Members

    IGmTestMonitorPolicy IGmTestMonitorPolicyFactory.Create()
    {
        return new GmTestMonitorPolicy(_gmContext.LoggerServices);
    }

    #endregion

    #region IGmTestProcessorFactory Members

    /// <summary>
    /// Called once for each test session built, so each processor gets its own executor, while the
    /// processor and executor share the cached serializer.
    /// </summary>
    IGmTestProcessor IGmTestProcessorFactory.Create()
    {
        return new GmTestProcessor(
            ((ITestDataSerializerFactory)this).Create(),
            ((ITestResultValidatorFactory)this).Create(),
            ((IGmTestExecutorFactory)this).Create(),
            _globalPolicies, _fileSystem);
    }

    #endregion

    #region IGmTestSessionPolicyFactory Members

    IGmTestSessionPolicy IGmTestSessionPolicyFactory.Create(ITestMonitorCapabilities desiredCapabilities)
    {
        if (desiredCapabilities == null)
        {
            throw new ArgumentNullException(nameof(desiredCapabilities));
        }

        // Combines the caller's desired capabilities with the shared global policy.
        return new GmTestSessionPolicy(desiredCapabilities, _globalPolicies);
    }

    #endregion

    #region IHttpMethodJsonConverterFactory Members

    JsonConverter<System.Net.Http.HttpMethod> IHttpMethodJsonConverterFactory.Create()
    {
        return new HttpMethodJsonConverter();
    }

    #endregion

    #region IIPAddressJsonConverterFactory Members

    JsonConverter<System.Net.IPAddress> IIPAddressJsonConverterFactory.Create()
    {
        return new IPAddressJsonConverter();
    }

    #endregion

    #region ILoggerServicesFactory Members

    ILoggerServices ILoggerServicesFactory.Create(string uniqueId,
        IReadOnlyDictionary<string, object>? capabilities)
    {
        // uniqueId must be non-null and contain a non-whitespace character; capabilities, although
        // typed as nullable, is required as well.
        GeneralValidationHelper.VerifyArgument(uniqueId, nameof(uniqueId),
            GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

        if (capabilities == null)
        {
            throw new ArgumentNullException(nameof(capabilities));
        }

        // Built over the host's logger with the literal prefix "gcmp" plus the caller's id and
        // capabilities.
        return new LoggerServices(_hostContext.Logger, "gcmp", uniqueId, capabilities);
    }

    #endregion

    #region IMetricItemFactory Members

    Domain.Entities.IMetricItem IMetricItemFactory.Create()
    {
        return new GmMetrics();
    }

    #endregion

    #region IMetricItemJsonConverterFactory Members

    CustomCreationConverter<Domain.Entities.IMetricItem> IMetricItemJsonConverterFactory.Create()
    {
        return new MetricItemJsonConverter(this);
    }

    #endregion

    #region IMonitorTestResultsFactory Members

    IGmMonitorTestResults IMonitorTestResultsFactory.Create()
    {
        return new GmMonitorTestResults();
    }

    #endregion

    #region IMonitorTestResultsJsonConverterFactory Members

    CustomCreationConverter<IGmMonitorTestResults> IMonitorTestResultsJsonConverterFactory.Create()
    {
        return new MonitorTestResultsJsonConverter(this);
    }

    #endregion

    #region IPageResultFactory Members

    Domain.Entities.IPageResult IPageResultFactory.Create()
    {
        return new GmPageResult();
    }

    #endregion

    #region IPageResultJsonConverterFactory Members

    CustomCreationConverter<Domain.Entities.IPageResult> IPageResultJsonConverterFactory.Create()
    {
        return new PageResultJsonConverter(this);
    }

    #endregion

    #region IStepResultsFactory Members

    IGmStepResults IStepResultsFactory.Create()
    {
        return new GmStepResults();
    }

    #endregion

    #region IStepResultsJsonConverterFactory Members

    CustomCreationConverter<IGmStepResults> IStepResultsJsonConverterFactory.Create()
    {
        return new StepResultsJsonConverter(this);
    }

    #endregion

    #region IStringObjectDictionaryJsonConverterFactory Members

    JsonConverter<IReadOnlyDictionary<string, object>> IStringObjectDictionaryJsonConverterFactory.Create()
    {
        // Returns a new converter on each call, built over the shared file system, the host's data
        // cache provider and the monitor logger.
        return new GmStringObjectDictionaryJsonConverter2(_fileSystem, _hostContext.DataCacheProvider, _gmContext.LoggerServices);
    }

    #endregion

    #region ITestDataSerializerFactory Members

    ITestDataSerializer ITestDataSerializerFactory.Create()
    {
        // Cached: the first call builds the harmony type converter and JSON settings that the
        // serializer then keeps for the factory's lifetime.
        _testDataSerializer ??= new TestDataSerializer(
                ((IGmHarmonyTypeConverterFactory)this).Create(),
                ((IGmJsonSerializerSettingsFactory)this).Create(), _gmContext.LoggerServices);

        return _testDataSerializer;
    }

    #endregion

    #region ITestPolicyValidatorFactory Members

    ITestPolicyValidator ITestPolicyValidatorFactory.Create()
    {
        // Returns a new validator on each call, logging through the monitor context's logger.
        return new TestPolicyValidator(_gmContext.LoggerServices);
    }

    #endregion

    #region ITestResultValidatorFactory Members

    ITestResultValidator ITestResultValidatorFactory.Create()
    {
        // Returns a new validator on each call, logging through the monitor context's logger.
        return new TestResultValidator(_gmContext.LoggerServices);
    }

    #endregion

    #region Member Variables

    private const string MonitorPrefix = "gcmp";
    /// <summary>
    /// Holds the default token until a command executor session is created; it is read only when
    /// building test sessions.
    /// </summary>
    private CancellationToken _cancellationToken;
    private readonly ITestMonitorHostContext2 _hostContext;

    /// <summary>
    /// Filled lazily by its factory method and reused for the factory's lifetime.
    /// </summary>
    private ICtmMetadataManager? _ctmMetadataManager;
    private ICtmMetadataValidator? _ctmMetadataValidator;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Assigned in the constructor and not replaced later, since the ??= in its factory method acts
    /// only while the field is null.
    /// </summary>
    private IGmGlobalPolicy _globalPolicies;
    private IGeneralMonitorContext _gmContext;
    private readonly ISecurityHelper _securityHelper;
    private ITestDataSerializer? _testDataSerializer;

    #endregion
}
