/*
 * Creates each object in its own new child scope of one root scope and records which scope belongs
 * to which object, so Cleanup can later dispose that scope along with what it resolved. The three
 * Create methods differ only in how the registration is looked up (by type, key or name) and share
 * the same begin, resolve and track steps. The object-to-scope map is a ConcurrentDictionary, so
 * calls may come from several threads.
 */
using System;
using System.Collections.Concurrent;
using Autofac;
using Autofac.Core;

namespace MivoRia.Agent.Foundation.Container
{
    /// <inheritdoc />
    public class LifetimeScopeManager : ILifetimeScopeManager
    {
        /// <inheritdoc />
        public LifetimeScopeManager(ILifetimeScope globalScope)
        {
            // Every scope this manager begins is a child of this one.
            _globalScope = globalScope ?? throw new ArgumentNullException(nameof(globalScope));
        }

        /// <inheritdoc />
        public T Create<T>(string scopeName, params Parameter[] parameters)
            where T : class
        {
            var lifetimeScope = _globalScope.BeginLifetimeScope(scopeName);
            var instance = lifetimeScope.Resolve<T>(parameters);
            // Tracking happens only after a successful resolve, and the instance itself is the
            // dictionary key, so lookup uses its Equals and GetHashCode.
            AddScope(instance, lifetimeScope);
            return instance;
        }

        /// <inheritdoc />
        public T CreateKeyed<T>(object key, string scopeName, params Parameter[] parameters)
            where T : class
        {
            var lifetimeScope = _globalScope.BeginLifetimeScope(scopeName);
            // Same steps as Create, but the registration is chosen by key.
            var instance = lifetimeScope.ResolveKeyed<T>(key, parameters);
            AddScope(instance, lifetimeScope);
            return instance;
        }

        /// <inheritdoc />
        public T CreateNamed<T>(string name, string scopeName, params Parameter[] parameters)
            where T : class
        {
            var lifetimeScope = _globalScope.BeginLifetimeScope(scopeName);
            // Same steps as Create, but the registration is chosen by name.
            var instance = lifetimeScope.ResolveNamed<T>(name, parameters);
            AddScope(instance, lifetimeScope);
            return instance;
        }

        /// <inheritdoc />
        public void Cleanup(object objectToCleanup)
        {
            // Null is ignored rather than reported as untracked.
            if (objectToCleanup == null)
                return;

            // TryRemove both finds and unregisters the scope, so a second Cleanup of the same
            // object reaches the throw below.
            if (_objectScopes.TryRemove(objectToCleanup, out var scope))
            {
                scope.Dispose();
            }
            else
            {
                throw new InvalidOperationException("Attempted to cleanup an object that was not tracked");
            }
        }

        private void AddScope(object createdObject, ILifetimeScope scope)
        {
            // Fails when an equal object is already tracked, for example when the resolved
            // registration hands back a shared instance.
            if (!_objectScopes.TryAdd(createdObject, scope))
            {
                throw new InvalidOperationException("The created object is already being tracked.");
            }
        }

        /// <summary>
        /// The root lifetime scope
        /// </summary>
        private readonly ILifetimeScope _globalScope;
        /// <summary>
        /// The object created to lifetime scope mapping
        /// </summary>
        private readonly ConcurrentDictionary<object, ILifetimeScope> _objectScopes
            = new ConcurrentDictionary<object, ILifetimeScope>();
    }
}
