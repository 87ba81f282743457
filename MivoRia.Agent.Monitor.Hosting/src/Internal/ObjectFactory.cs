/*
 * Serves many factory interfaces from one class. Each explicitly implemented Create method
 * resolves the requested interface from the global lifetime scope given at construction, passing
 * the method's arguments as constructor parameters. TypedParameter matches a constructor parameter
 * by type and NamedParameter by name, so the argument types used here must fit the registered
 * constructors. Overloads taking an existing object of the same interface pass it as the single
 * argument to the new instance. Because the implementations are explicit, callers reach them only
 * through the factory interfaces.
 */
using Autofac;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class ObjectFactory : IMetricItemFactory, IMonitorTestResultsFactory, IPageResultFactory, IStepResultsFactory, ITestMonitorCapabilitiesFactory,
		ITestMonitorHostContextFactory, ITestMonitorInfoFactory, ITestMonitorPolicyFactory, ITestResultsFactory, IWebDriverCommandFactory,
		IWebDriverCommandResponseFactory, INewSessionCommandParametersFactory, IWebDriverCapabilitiesFactory, INavigateToCommandParametersFactory
	{
        private ILifetimeScope _Scope {get;}
        public ObjectFactory(ILifetimeScope globalScope) : base()
        {
            this._Scope = globalScope;
        }

		IMetricItem IMetricItemFactory.Create(IMetricItem otherMetricItem)
		{
			// The given metric item becomes the constructor argument of type IMetricItem, so the
			// registered type decides what it does with it.
			return this._Scope.Resolve<IMetricItem>(new TypedParameter(typeof(IMetricItem), otherMetricItem));
		}

		IMonitorTestResults IMonitorTestResultsFactory.Create()
		{
			return this._Scope.Resolve<IMonitorTestResults>();
		}

		IMonitorTestResults IMonitorTestResultsFactory.Create(IMonitorTestResults otherMonitorResults)
		{
			return this._Scope.Resolve<IMonitorTestResults>(new TypedParameter(typeof(IMonitorTestResults), otherMonitorResults));
		}

		IPageResult IPageResultFactory.Create(IPageResult otherPageResult)
		{
			return this._Scope.Resolve<IPageResult>(new TypedParameter(typeof(IPageResult), otherPageResult));
		}

		IStepResults IStepResultsFactory.Create()
		{
			return this._Scope.Resolve<IStepResults>();
		}

		IStepResults IStepResultsFactory.Create(IStepResults otherStepResults)
		{
			return this._Scope.Resolve<IStepResults>(new TypedParameter(typeof(IStepResults), otherStepResults));
		}

		ITestMonitorCapabilities ITestMonitorCapabilitiesFactory.Create(IBaseTest test, IProxySettings proxySettings)
		{
			return this._Scope.Resolve<ITestMonitorCapabilities>(
				new TypedParameter(typeof(IBaseTest), test),
				new TypedParameter(typeof(IProxySettings), proxySettings));
		}

		ITestMonitorHostContext ITestMonitorHostContextFactory.Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository)
		{
			return this._Scope.Resolve<ITestMonitorHostContext>(
				new TypedParameter(typeof(ITestMonitorPolicy), monitorPolicy),
				new TypedParameter(typeof(IDictionary<string, string>), genericRepository));
		}

		/// <summary>
		/// Named parameters are needed here because all three arguments are strings, and typed
		/// parameters could not tell them apart.
		/// </summary>
		ITestMonitorInfo ITestMonitorInfoFactory.Create(string assemblyLocation, string key, string typeName)
		{
			return this._Scope.Resolve<ITestMonitorInfo>(
				new NamedParameter("assemblyLocation", assemblyLocation), 
				new NamedParameter("key", key),
				new NamedParameter("typeName", typeName));
		}

		ITestMonitorPolicy ITestMonitorPolicyFactory.Create(string monitorBaseName)
		{
			// The parameter type comes from the value, so it is string for any non-null name, and
			// a null name throws NullReferenceException before resolving.
			return this._Scope.Resolve<ITestMonitorPolicy>(new TypedParameter(monitorBaseName.GetType(), monitorBaseName));
		}

		ITestResults ITestResultsFactory.Create()
		{
			return this._Scope.Resolve<ITestResults>();
		}

		ITestResults ITestResultsFactory.Create(ITestResults otherResults)
		{
			return this._Scope.Resolve<ITestResults>(new TypedParameter(typeof(ITestResults), otherResults));
		}

        IWebDriverCommand IWebDriverCommandFactory.CreateById(string commandId)
        {
            // Commands are keyed registrations looked up by commandId; an id with no registration
            // makes Autofac throw ComponentNotRegisteredException.
            return this._Scope.ResolveNamed<IWebDriverCommand>(commandId);
        }

        /// <summary>
        /// The three response overloads each resolve a different response interface, chosen by the
        /// argument list, and return it as the common IWebDriverCommandResponse; here the string
        /// and bool are matched to constructor parameters by type.
        /// </summary>
        IWebDriverCommandResponse IWebDriverCommandResponseFactory.Create(string extractedValue, bool isBinary)
        {
            return this._Scope.Resolve<IGetResponseContentCommandResponse>(
                new TypedParameter(typeof(string), extractedValue),
                new TypedParameter(typeof(bool), isBinary)
            );
        }

        IWebDriverCommandResponse IWebDriverCommandResponseFactory.Create(string sessionId, IWebDriverCapabilities capabilities)
        {
            return this._Scope.Resolve<INewSessionCommandResponse>(
                new TypedParameter(typeof(string), sessionId),
                new TypedParameter(typeof(IWebDriverCapabilities), capabilities)
            );
        }

        /// <summary>
        /// The bool and string types differ, so ready and message can be passed as typed parameters
        /// without ambiguity.
        /// </summary>
        IWebDriverCommandResponse IWebDriverCommandResponseFactory.Create(bool ready, string message)
        {
            return this._Scope.Resolve<IStatusCommandResponse>(
                new TypedParameter(typeof(bool), ready),
                new TypedParameter(typeof(string), message)
            );
        }

        INewSessionCommandParameters INewSessionCommandParametersFactory.Create()
        {
            return this._Scope.Resolve<INewSessionCommandParameters>();
        }

        IWebDriverCapabilities IWebDriverCapabilitiesFactory.Create()
        {
            return this._Scope.Resolve<IWebDriverCapabilities>();
        }

        INavigateToCommandParameters INavigateToCommandParametersFactory.Create()
        {
            return this._Scope.Resolve<INavigateToCommandParameters>();
        }
    }
}
