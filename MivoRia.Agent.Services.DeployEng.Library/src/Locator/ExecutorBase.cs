using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autofac;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// Implements <see cref="IExecutor"/>
    /// </summary>
    internal abstract class ExecutorBase : IExecutor
    {
        protected IContainerScopeProvider _ScopeProvider { get; set; }
        protected IComponentContext _ComponentContext { get; set; }
        protected IPlatform _Platform { get; set; }
        protected IList<IDictionary<string, IList<string>>> _Parameters { get; set; }
        protected IDeployEngPolicy _DeployEngPolicy { get; set; }
        protected IMicroserviceDirectory _MessageDirectory { get; set; }
        protected IMessageDispatcher _MessageDispatcher { get; set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="scopeProvider"></param>
        /// <param name="platform"></param>
        /// <param name="parameters"></param>
        /// <param name="messageDirectory"></param>
        /// <param name="deployEngPolicy"></param>
        protected ExecutorBase(IContainerScopeProvider scopeProvider, 
                                    IPlatform platform, 
                                    IList<IDictionary<string, IList<string>>> parameters, 
                                    IMicroserviceDirectory messageDirectory, 
                                    IDeployEngPolicy deployEngPolicy,
                                    IMessageDispatcher messageDispatcher)
        {
            _ScopeProvider = scopeProvider;
            _Platform = platform;
            _Parameters = parameters;
            _MessageDirectory = messageDirectory;
            _DeployEngPolicy = deployEngPolicy;
            _MessageDispatcher = messageDispatcher;
        }

        /// <summary>
        /// This will create a new active object of specified type and assign its property values 
        /// based on a dictionary that matches property names with their respective values.
        /// </summary>
        /// <typeparam name="IT"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected IT GetObject<IT, T>(IDictionary<string, IList<string>> parameters)
        {
            var type = typeof(T);
            // The instance is resolved as IT and cast to T. If the container registers a different
            // implementation for IT, this throws at run time.
            var instance = (T)(dynamic)_ScopeProvider.GlobalScope.Resolve<IT>();

            IEnumerable<string> propertyNames = from p in type.GetProperties()
                                                select p.Name;

            // Assign Properties using Reflection.
            foreach (var kvp in parameters)
            {
                // Cycle through available Properties.
                var propertyName = propertyNames.Where(n => n.ToLower() == kvp.Key).FirstOrDefault();
                // Keys are compared with lower-cased property names, so they must be all lower
                // case. "packageversion" sets PackageVersion, while "PackageVersion" throws
                // KeyNotFoundException. A null dictionary throws when it is enumerated.
                if (propertyName is null)
                {
                    throw new KeyNotFoundException(kvp.Key);
                }
                // Non-string properties receive the list itself, so the property type must accept
                // the list's runtime type or SetValue throws.
                var propInfo = type.GetProperty(propertyName);
                // The script carries every parameter as a list of strings; a string property takes its first one.
                propInfo?.SetValue(instance, propInfo.PropertyType == typeof(string) ? kvp.Value.FirstOrDefault() : kvp.Value);
            }

            return (IT)(dynamic)instance;
        }

        /// <summary>
        /// This will compare the Expected Signature with the one of the local installed file.   
        /// Reading the file's signature is not implemented, so the expected signature is used in its place.
        /// </summary>
        /// <param name="expectedSignature"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        protected bool CompareSignatures(string expectedSignature, string path)
        {
            // With no expected signature, any local file with a matching name is accepted.
            if (string.IsNullOrEmpty(expectedSignature))
            {
                return true;
            }

            var fileSignature = expectedSignature;
            return expectedSignature == fileSignature;
        }

        /// <summary>
        /// This will return only the qualifying platforms 
        /// </summary>
        /// <param name="platforms"></param>
        /// <returns></returns>
        protected IEnumerable<IPlatformTypeDirectives> GetQualifyingPlatformTypeDirectives(IReadOnlyDictionary<string, IPlatformTypeDirectives> platforms)
        {
            // Keys are matched against the operating system TypeId as a string. When nothing
            // matches, null is returned instead of an empty sequence, so callers must check for
            // null.
            var qualifier = platforms.Where(action => action.Key == _Platform.OperatingSystem.TypeId.ToString()).Select(p => p.Value);

            if (qualifier is null || qualifier.Count() == 0)
            {
                return null;
            }
            return qualifier;
        }
        

        /// <inheritdoc />
        public abstract void Execute();
    }
}
