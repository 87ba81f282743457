/*
 * Combines the unkeyed policy sources with those keyed to the current operating system's TypeId,
 * and sorts them by the Priority in each type's PolicySourcePriorityAttribute, in ascending order.
 * The sorted list is built once in the constructor and the same list is returned on every call. As
 * a result, SystemPolicy and PolicyDictionary walk the same sources in the same order, and later
 * entries override earlier ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal
{
    internal class PolicySourceFactory : IPolicySourceFactory
    {
        private IReadOnlyList<IPolicySource> PolicySources { get; }

        public PolicySourceFactory(ILifetimeScope globalScope,
                                    IOperatingSystemInfo osInfo,
                                    IList<IPolicySource> policySources
                             )
        {
            // Autofac's implicit collection support returns the components registered under this
            // key.
            var platformSpecificPolicySources =
                globalScope.ResolveKeyed<IList<IPolicySource>>(osInfo.TypeId);

            // Order by priority
            policySources = policySources.Concat(platformSpecificPolicySources)
                                         .OrderBy
                                         (
                                            p => p.GetType()
                                                  .GetCustomAttribute<PolicySourcePriorityAttribute>()
                                                  .Priority
                                         )
                                         .ToList();

            // ToList builds a List, which implements IReadOnlyList, so the cast holds. OrderBy is
            // stable, so sources with equal priority keep unkeyed sources ahead of keyed ones.
            PolicySources = (IReadOnlyList<IPolicySource>)policySources;
        }

        #region IPolicySourceFactory implementation 

        public IReadOnlyList<IPolicySource> CreatePolicySources()
        {
            return PolicySources;
        }
        #endregion
    }
}
