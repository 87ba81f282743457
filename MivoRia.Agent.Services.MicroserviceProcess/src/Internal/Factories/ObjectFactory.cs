/*
 * Creates objects for several factory interfaces by resolving them from one Autofac lifetime
 * scope, turning each call's arguments into Autofac named or typed parameters. The interface
 * methods are implemented explicitly, so callers reach them only through those interfaces. The
 * proxy method turns a proxy policy into a parameter list, or returns null when the policy asks
 * for no usable proxy. Shared variables are resolved with file mode and access arguments, and
 * opening one unwraps a nested resolution failure into a FileNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Autofac.Core;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Interprocess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Factories.ThirdParty;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy;
using JsonFlatFileDataStore;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Factories
{
    internal class ObjectFactory : IDataStoreFactory, IMicroserviceStateRepositoryCriteriaFactory, IProxySettingsFactory,
        ISharedVariableFactory, ITriggerActionFactory
    {
        /// <summary>
        /// Lifetime scope passed in at construction; every Create and Open call resolves from it,
        /// so its registrations decide which concrete types come back.
        /// </summary>
        protected ILifetimeScope Scope { get; }

        /// <inheritdoc />
        public ObjectFactory(ILifetimeScope globalScope)
        {
            Scope = globalScope;
        }

        IDataStore IDataStoreFactory.Create(string jsonStoreFileName)
        {
            // NamedParameter matches by constructor parameter name, so the registered data store's
            // constructor must take a parameter named path.
            return Scope.Resolve<IDataStore>(new NamedParameter("path", jsonStoreFileName));
        }

        IRepositoryCriteria<string> IMicroserviceStateRepositoryCriteriaFactory.Create(string keyExpression)
        {
            // As above, the registered criteria type must have a constructor parameter named key.
            return Scope.Resolve<IRepositoryCriteria<string>>(new NamedParameter("key", keyExpression));
        }

        IProxySettings IProxySettingsFactory.Create(IProxyConfigPolicy proxyConfigPolicy)
        {
            // A policy that disables proxying, or enables it with neither fixed nor PAC mode,
            // yields null instead of a settings object, so callers must handle null.
            if (!proxyConfigPolicy.UseProxy)
                return null;
            if (!proxyConfigPolicy.UseFixed && !proxyConfigPolicy.UsePac)
                return null;

            List<Parameter> paramList = new List<Parameter>();
            // A null or empty bypass list adds no parameter.
            if (proxyConfigPolicy.BypassList != null && proxyConfigPolicy.BypassList.Count > 0)
            {
                //Autofac doesn't know how to resolve List<>. Instead of adding a reference in this project to
                //Autofac just to power this type, we use TypedParameter as an escape hatch to Autofac's ctor verifier.
                paramList.Add(new TypedParameter(typeof(List<string>), proxyConfigPolicy.BypassList));
            }

            // bypassLocal is passed only when true.
            if (proxyConfigPolicy.BypassLocal)
            {
                paramList.Add(new NamedParameter("bypassLocal", proxyConfigPolicy.BypassLocal));
            }

            // The fixed table is read only in fixed mode, and each protocol's entry is passed only
            // when present and non-null; a table holding just an Https entry yields only
            // fixedProxyHttps.
            if (proxyConfigPolicy.UseFixed && proxyConfigPolicy.FixedProxyTable != null)
            {
                if (proxyConfigPolicy.FixedProxyTable.TryGetValue(ProxyProtocolType.Http, out Uri fixedProxyTableEntry)
                    && fixedProxyTableEntry != null)
                {
                    paramList.Add(new NamedParameter("fixedProxyHttp", fixedProxyTableEntry));
                }

                if (proxyConfigPolicy.FixedProxyTable.TryGetValue(ProxyProtocolType.Https,
                        out Uri fixedProxyTableEntryHttps)
                    && fixedProxyTableEntryHttps != null)
                {
                    paramList.Add(new NamedParameter("fixedProxyHttps", fixedProxyTableEntryHttps));
                }

                if (proxyConfigPolicy.FixedProxyTable.TryGetValue(ProxyProtocolType.Ftp,
                        out Uri fixedProxyTableEntryFtp)
                    && fixedProxyTableEntryFtp != null)
                {
                    paramList.Add(new NamedParameter("fixedProxyFtp", fixedProxyTableEntryFtp));
                }
            }

            // The PAC address is passed only in PAC mode and when non-null, so a policy with both
            // modes can supply fixed entries and a PAC address together.
            if (proxyConfigPolicy.UsePac && proxyConfigPolicy.PacUrl != null)
            {
                paramList.Add(new NamedParameter("pacUrl", proxyConfigPolicy.PacUrl));
            }

            // Credentials are supplied only when both username and password are non-empty; a
            // username without a password takes the else branch, and the domain is considered only
            // with credentials.
            if (!string.IsNullOrEmpty(proxyConfigPolicy.Username) && !string.IsNullOrEmpty(proxyConfigPolicy.Password))
            {
                //Autofac doesn't know how to resolve the following value-types. Instead of introducing an unnecessary hard dependency
                //on Autofac here, we use TypedParameter as an escape hatch for Autofac's contructor verifier.
                paramList.Add(new TypedParameter(typeof(TestUserName),
                    new TestUserName(proxyConfigPolicy.Username)));
                paramList.Add(new TypedParameter(typeof(TestPassword), 
                    new TestPassword(proxyConfigPolicy.Password)));
                if (!string.IsNullOrEmpty(proxyConfigPolicy.Domain))
                {
                    paramList.Add(new NamedParameter("domain", proxyConfigPolicy.Domain));
                }
            }
            else
            {
                // User name and password parameters are always supplied, here as their Invalid
                // values, so the constructor receives these typed arguments even without
                // credentials.
                paramList.Add(new TypedParameter(typeof(TestUserName), TestUserName.Invalid));
                paramList.Add(new TypedParameter(typeof(TestPassword), TestPassword.Invalid));
            }

            IProxySettings proxySettings = Scope.Resolve<IProxySettings>(paramList.ToArray());

            return proxySettings;
        }

        ITriggerAction ITriggerActionFactory.Create(ulong thresholdValue, Milliseconds thresholdInterval, object context)
        {
            // Parameters are typed by the arguments' runtime types, while context is typed as
            // object so it matches a constructor parameter declared as object rather than the
            // argument's own type.
            return Scope.Resolve<ITriggerAction>(new TypedParameter(thresholdValue.GetType(), thresholdValue),
                new TypedParameter(thresholdInterval.GetType(), thresholdInterval),
                new TypedParameter(typeof(object), context));
        }

        ISharedVariable<T> ISharedVariableFactory.Create<T>(string name)
        {
            // Creation passes CreateNew with read-write access; Open below passes Open with the
            // caller's access.
            return Scope.Resolve<ISharedVariable<T>>(new TypedParameter(typeof(string), name),
                new TypedParameter(typeof(FileMode), FileMode.CreateNew),
                new TypedParameter(typeof(FileAccess), FileAccess.ReadWrite));
        }

        ISharedVariable<T> ISharedVariableFactory.Open<T>(string name, FileAccess access)
        {
            try
            {
                return Scope.Resolve<ISharedVariable<T>>(new TypedParameter(typeof(string), name),
                    new TypedParameter(typeof(FileMode), FileMode.Open),
                    new TypedParameter(typeof(FileAccess), access));
            }
            catch (DependencyResolutionException ex)
            {
                // Only a FileNotFoundException nested inside an inner
                // DependencyResolutionException is rethrown on its own, letting callers of Open
                // catch a missing variable directly; any other failure propagates unchanged.
                if (ex.InnerException is DependencyResolutionException &&
                    ex.InnerException.InnerException is FileNotFoundException fileNotFoundEx)
                    throw fileNotFoundEx;
                throw;
            }
        }
    }
}
