/*
 * Creates data cache entries in lifetime scopes tagged "DataCacheEntryScope", either from a string
 * prefix or from id bytes, and Cleanup hands an entry back to the scope manager.
 */
using Autofac;
using Autofac.Core;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    public class ScopedDataCacheEntryFactory : IScopedDataCacheEntryFactory
    {
        private readonly ILifetimeScopeManager _lifetimeScopeManager;

        private const string DataCacheEntryScopeName = "DataCacheEntryScope";

        public ScopedDataCacheEntryFactory(ILifetimeScopeManager lifetimeScopeFactory)
        {
            _lifetimeScopeManager = lifetimeScopeFactory ?? throw new ArgumentNullException(nameof(lifetimeScopeFactory));
        }

        public IDataCacheEntry Create(string prefix)
        {
            // Both parameters are always supplied, with the unused one as null, so the entry's
            // constructor receives a string and a byte list with the other left null.
            Parameter[] parameters = new Parameter[]
                {
                    new TypedParameter(typeof(string), prefix),
                    new TypedParameter(typeof(IReadOnlyList<byte>), null)
                };
            return this._lifetimeScopeManager.Create<IDataCacheEntry>(DataCacheEntryScopeName,
                parameters);
        }

        public IDataCacheEntry Create(IReadOnlyList<byte> idBytes)
        {
            try
            {
                Parameter[] parameters = new Parameter[]
                {
                    new TypedParameter(typeof(string), null),
                    new TypedParameter(typeof(IReadOnlyList<byte>), idBytes)
                };
                return this._lifetimeScopeManager.Create<IDataCacheEntry>(DataCacheEntryScopeName,
                    parameters);
            }
            catch (DependencyResolutionException ex)
            {
                // When the inner exception is itself a DependencyResolutionException with its own
                // inner exception, that innermost exception is thrown instead, so callers see its
                // own type rather than Autofac's wrapper. Throwing it this way restarts its stack
                // trace, and all other failures rethrow unchanged.
                if (ex.InnerException != null && ex.InnerException is DependencyResolutionException && ex.InnerException.InnerException != null)
                    throw ex.InnerException.InnerException;
                throw;
            }
        }

        public void Cleanup(IDataCacheEntry entry)
        {
            this._lifetimeScopeManager.Cleanup(entry);
        }
    }
}
