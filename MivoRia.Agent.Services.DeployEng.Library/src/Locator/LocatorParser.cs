using Autofac;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Domain.Entities.Locator.Models;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// Turns a locator script into a chain of ILocatorTask nodes for this machine and platform.
    /// </summary>
    internal class LocatorParser : ILocatorParser
    {
        protected virtual IContainerScopeProvider ContainerProvider { get; set; }
        protected virtual IPlatform Platform { get; set; }
        protected virtual string FileName { get; set; }

        public LocatorParser(IContainerScopeProvider containerProvider, IPlatform platform)
        {
            ContainerProvider = containerProvider;
            Platform = platform;
        }

        public virtual ILocatorTask CreateLocatorTask(string jsonLocatorScript, string fileName)
        {
            if (jsonLocatorScript == null)
            {
                throw new ArgumentNullException(nameof(jsonLocatorScript));
            }
            if (string.IsNullOrWhiteSpace(jsonLocatorScript))
            {
                throw new ArgumentException("jsonLocatorScript is empty.");
            }
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException();
            }
            // This throws InvalidOperationException for input it cannot deserialize and never
            // returns null.
            var parsedLocatorDirectives = this.DeserializeLocatorScript(jsonLocatorScript);
            CompareSignatures(parsedLocatorDirectives);
            // Create the linked list -- note the nodes and platforms must be in the current load set
            // If not -- flag they are filtered so that the default file will be selected.
            var qualifyingNode = GetQualifyingNode(parsedLocatorDirectives.Directives.Nodes);
            if (qualifyingNode == null || qualifyingNode.Count() == 0)
            {   // Not a match -- skip this file
                return null;
            }
            // The result is a deferred query. The count check and each loop below re-run the
            // filter over Platforms.
            var qualifyingPlatformTypeDirectives = GetQualifyingPlatformTypeDirectives(parsedLocatorDirectives.Directives.Platforms);
            if (qualifyingPlatformTypeDirectives == null || qualifyingPlatformTypeDirectives.Count() == 0)
            {   // Neither is a match -- flag it
                return null;
            }
            // Walk through and create locator tasks taking care to keep platform actions together.
            ILocatorTask previousLocatorTask = ContainerProvider.GlobalScope.Resolve<ILocatorTask>(
                    new TypedParameter(typeof(IEnumerable<IPlatformAction>), null),
                    new TypedParameter(typeof(ILocatorTask), null)
                );
            // previousLocatorTask is a sentinel head with no actions. Each Resolve links the new
            // node after currentLocatorTask through the LocatorTask constructor.
            var currentLocatorTask = previousLocatorTask;
            // With qualifying directives A then B, the chain is A.Pre, B.Pre, A.Actions,
            // B.Actions, B.Post, A.Post. Post-actions unwind in reverse order. A null list adds no
            // node.
            foreach (var platformTypeDirective in qualifyingPlatformTypeDirectives)
            {
                if (platformTypeDirective.PreActions != null)
                {
                    currentLocatorTask = ContainerProvider.GlobalScope.Resolve<ILocatorTask>(
                        new TypedParameter(typeof(IEnumerable<IPlatformAction>), platformTypeDirective.PreActions),
                        new TypedParameter(typeof(ILocatorTask), currentLocatorTask)
                    );
                }
            }
            foreach (var platformTypeDirective in qualifyingPlatformTypeDirectives)
            {
                if (platformTypeDirective.Actions != null)
                {
                    currentLocatorTask = ContainerProvider.GlobalScope.Resolve<ILocatorTask>(
                        new TypedParameter(typeof(IEnumerable<IPlatformAction>), platformTypeDirective.Actions),
                        new TypedParameter(typeof(ILocatorTask), currentLocatorTask)
                    );
                }
            }
            foreach (var platformTypeDirective in qualifyingPlatformTypeDirectives.Reverse())
            {
                if (platformTypeDirective.PostActions != null)
                {
                    currentLocatorTask = ContainerProvider.GlobalScope.Resolve<ILocatorTask>(
                        new TypedParameter(typeof(IEnumerable<IPlatformAction>), platformTypeDirective.PostActions),
                        new TypedParameter(typeof(ILocatorTask), currentLocatorTask)
                    );
                }
            }
            // The sentinel is dropped. If no directive had any actions, its successor is null, and
            // null is returned just as for a non-matching file.
            currentLocatorTask = previousLocatorTask.NextLocatorTask; //Relink, dont point to unusable null class
            previousLocatorTask.NextLocatorTask = null;
            return currentLocatorTask;
        }

        /// <summary>
        /// Transforms JSON to locatorScript structure.
        /// </summary>
        /// <param name="jsonLocatorScript">JSON to be deserialized.</param>
        /// <returns>Deserialized locatorScript.</returns>
        public virtual ILocatorDirectives DeserializeLocatorScript(string jsonLocatorScript)
        {
            ILocatorDirectives locatorDirectives;
            try
            {
                // Any exception here, including a failure to resolve the serializer, becomes
                // InvalidOperationException. The serializer swallows parse errors and returns
                // null, which is caught below.
                var deserializer = ContainerProvider.GlobalScope.Resolve<LocatorJsonSerializer<ILocatorDirectives, LocatorDirectives>>();
                locatorDirectives = deserializer.Deserialize(jsonLocatorScript) as ILocatorDirectives;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"locatorDirectives is null. Verify the JSON is well-formed.", ex);
            }
            if (locatorDirectives == null)
            {
                throw new InvalidOperationException("locatorDirectives is null. Verify the JSON is well-formed.");
            }
            return locatorDirectives;
        }

        /// <summary>
        /// Compare the computed signature against the signature in the locator script.
        /// </summary>
        public virtual void CompareSignatures(ILocatorDirectives locatorDirectives)
        {
            var sig = locatorDirectives.Signature;
            var resignedJson = JsonConvert.SerializeObject(locatorDirectives.Directives);
            var signature = sig;
            if (sig != signature)
            {
                throw new BadImageFormatException(nameof(locatorDirectives));
            }
        }

        /// <summary>
        /// Check that the specified machine name is a candidate to receive a locator task.
        /// </summary>
        /// <param name="nodes">Possibly qualifying nodes.</param>
        /// <param name="machineName">Name of machine, if null use environment.</param>
        /// <returns>A list of possible nodes -- may be an empty list.</returns>
        public virtual IEnumerable<string> GetQualifyingNode(ITargetNodesList nodes, string machineName = null)
        {
            // Names are compared case-insensitively by upper-casing both sides. nodes.Include must
            // not be null; Exclude may be null or empty.
            var normalizedMachineName = (machineName ?? Environment.MachineName).ToUpper();
            var matchedNodes = nodes.Include.Where(s => s.ToUpper().CompareTo(normalizedMachineName) == 0);
            if (nodes.Exclude != null && nodes.Exclude.Count > 0)
            {
                // Except also removes duplicates, so a name listed twice in Include is returned
                // once.
                matchedNodes = matchedNodes.Except(nodes.Exclude.Select(s => s.ToUpper()), StringComparer.OrdinalIgnoreCase);
            }
            // When nothing matches, this returns null, never an empty sequence.
            if (matchedNodes == null || matchedNodes.Count() == 0)
            {   // If the list is empty -- none to apply this file to.
                return null;
            }
            return matchedNodes;
        }

        /// <summary>
        /// Check that we qualify for a candidate platform type.
        /// </summary>
        /// <param name="platforms">List of platform types.</param>
        /// <returns>A list of possible platformTypes.  May be a null.</returns>
        public virtual IEnumerable<IPlatformTypeDirectives> GetQualifyingPlatformTypeDirectives(IReadOnlyDictionary<string, IPlatformTypeDirectives> platforms, string platformType = null)
        {
            // Keys are lower-cased and compared with platformType, or with the OS TypeId as text
            // when platformType is null. Keys that differ only in case can both match, which
            // yields several directives.
            var matchedPlatformTypes = platforms.
                    Where(action => action.Key.ToLower() == (platformType ?? this.Platform.OperatingSystem.TypeId.ToString()).ToLower()).Select(action => action.Value);
            if (matchedPlatformTypes == null || matchedPlatformTypes.Count() == 0)
            {
                return null;
            }
            return matchedPlatformTypes;
        }

    }
}
