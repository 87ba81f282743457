/*
 * Hands out loggers by resolving ILog from the global scope, with the type's short name as the
 * string constructor argument.
 */
using Autofac;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class LoggerServices : ILoggerServices
    {
        protected ILifetimeScope Scope { get; }
        
        public LoggerServices(ILifetimeScope globalScope) : base()
        {
            this.Scope = globalScope;
        }
        public ILog GetLogger(Type type)
        {
            // Type.Name omits the namespace, so same-named types in different namespaces get the
            // same context text.
            var l = Scope.Resolve<ILog>(new TypedParameter(typeof(string), type.Name));
            return l;
        }
    }
}
