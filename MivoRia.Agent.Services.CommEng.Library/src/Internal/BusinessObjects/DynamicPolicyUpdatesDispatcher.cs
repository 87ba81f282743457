/*
 * Gathers changes to synchronized policies and sends them in batches to the TestEng and TxEng
 * microservices. The constructor uses reflection to build a registry of policy names whose
 * non-public class implements an interface marked PolicySynchronizationAttribute. It then seeds
 * the pending batch with every existing dictionary entry under those names. Start subscribes to
 * the dictionary's PropertyChanged. Each matching change updates the batch and restarts a delay
 * timer built on a linked CancellationTokenSource. When the timer fires, the callback swaps out
 * the batch and delivers one update message to each service. Start may be called once.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Internal;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using MivoRia.Agent.Foundation.Object;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    internal class DynamicPolicyUpdatesDispatcher : IDynamicPolicyUpdatesDispatcher
    {
        /// <summary>
        /// Counts calls to Start. Only the first call sees 1; the counter is never decremented, so
        /// every later call throws.
        /// </summary>
        private volatile Int32 _initializationCount;
        
        protected ICancellationToken CancellationToken { get; }
        protected IMessageDispatcher MessageDispatcher { get; set; }
        protected IMicroserviceDirectory MicroserviceDirectory { get; }
        protected IDynamicPolicyUpdatesDispatcherPolicy Policy { get; }
        protected IPolicyDictionary PolicyDictionary { get; }
        protected ISystemPolicy SystemPolicy { get; }
        protected IUpdatePoliciesMessageFactory UpdatePoliciesMessageFactory { get; }
        /// <summary>
        /// Delay timer for the next send. It is replaced on each matching change; null until the
        /// first one.
        /// </summary>
        protected CancellationTokenSource StartTokenSource { get; private set; }
        protected CancellationTokenRegistration StartCallback { get; private set; }
        protected ISet<String> PolicyClassRegistry { get; }
        /// <summary>
        /// The pending batch of cleaned policy keys and values. ResetPolicySettingsToSync replaces
        /// it as a whole when a batch is sent.
        /// </summary>
        protected virtual ConcurrentDictionary<String, String> PolicyClassAndProperties { get; set; }

        public DynamicPolicyUpdatesDispatcher(ICancellationToken cancellationToken, IDynamicPolicyUpdatesDispatcherPolicy dynamicPolicyUpdatesDispatcherPolicy, IMessageDispatcher messageDispatcher, IMicroserviceDirectory microserviceDirectory, IPolicyDictionary policyDictionary, ISystemPolicy systemPolicy, IUpdatePoliciesMessageFactory updatePoliciesMessageFactory)
        {
            CancellationToken = cancellationToken;
            Policy = dynamicPolicyUpdatesDispatcherPolicy;
            MessageDispatcher = messageDispatcher;
            MicroserviceDirectory = microserviceDirectory;
            PolicyDictionary = policyDictionary;
            SystemPolicy = systemPolicy;
            UpdatePoliciesMessageFactory = updatePoliciesMessageFactory;
            // Must follow the SystemPolicy assignment, which supplies the delimiter, and must come
            // before the next line, which filters the dictionary using this registry.
            PolicyClassRegistry = GetPolicyClassHashSetRegistry();
            PolicyClassAndProperties = new ConcurrentDictionary<String, String>(GetInitialPolicyEntriesToSynchronize());
        }

        public virtual void Start()
        {
            if (Interlocked.Increment(ref _initializationCount) > 1)
                throw new InvalidOperationException("DynamicPolicyUpdatesDispatcher object has already started.");

            // PolicyDictionary must implement INotifyPropertyChanged, or the cast throws
            // InvalidCastException.
            INotifyPropertyChanged notifiable = (INotifyPropertyChanged)PolicyDictionary;
            notifiable.PropertyChanged += PolicyDictionary_PropertyChanged;
        }

        // Core server families change their policies from several threads at once: one change at a time restarts the timer.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected virtual void PolicyDictionary_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // the polcies that will be directly added to the dictionary will be the separated policy e.g SessionEngPolicyHttpRequestRetryThreadInterval
            var policyPropertyNameList = e.PropertyName.Split(SystemPolicy.ConfigurationEntryPolicyValueDelimiter);

            // the policy name will be the "SesseionEng"
            // the cleaned up policy name with no "Policy" word in it
            var policyName = policyPropertyNameList.ElementAtOrDefault(0)?.Replace("Policy", String.Empty);

            // the exact property name of the changed policy "HttpRequestRetryThreadInterval"
            var propertyName = policyPropertyNameList.ElementAtOrDefault(1);

            // only add to dictionary for sync if the policyname is an actual policy database
            if (!String.IsNullOrEmpty(policyName) && !String.IsNullOrEmpty(propertyName))
            {
                // is the cleanedup policyname exists in my registry
                if (PolicyClassRegistry.Contains(policyName))
                {
                    // since we only want to send the dirty policies during a specific sync interval
                    // only update specific policy property (e.G add policy HttpRequestRetryThread if it doesnt exist yet
                    var policyNameAndPropertyName = policyName + SystemPolicy.ConfigurationEntryPolicyValueDelimiter + propertyName;

                    // The value is read with the cleaned key. For example, first segment
                    // "SessionEngPolicy" and property "HttpRequestRetryThreadInterval" give the
                    // key "SessionEng", then the delimiter, then "HttpRequestRetryThreadInterval".
                    var policyValue = PolicyDictionary[policyNameAndPropertyName];

                    // Repeated changes to one key within a delay window leave a single entry
                    // holding the latest value.
                    PolicyClassAndProperties.AddOrUpdate(policyNameAndPropertyName, policyValue, (policyKey_, policyValue_) => policyValue);

                    // Disposing the previous source stops its pending timer, and disposing the
                    // registration removes its send callback. A new change therefore pushes the
                    // send back instead of adding a second send.
                    if (StartTokenSource != null)
                    {
                        StartTokenSource.Dispose();
                        StartTokenSource = null;

                        StartCallback.Dispose();
                        StartCallback = default(CancellationTokenRegistration);
                    }

                    // Whenever the outer token is cancelled, HandleCancellation is called with
                    // null, once for each change that made this registration.
                    CancellationToken.Token.Register(() => HandleCancellation(null));

                    // Linked to the outer token, so cancelling the outer token also fires the send
                    // callback. SendUpdatedPolicyMessage then sees the outer cancellation and
                    // sends nothing.
                    StartTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken.Token);

                    StartCallback = StartTokenSource.Token.Register(SendUpdatedPolicyMessage);

                    // CancelAfter takes milliseconds. With a 500 ms delay and changes at 0, 300
                    // and 700 ms, one send happens at about 1200 ms.
                    StartTokenSource.CancelAfter((Int32)Policy.DispatchDelayTimeout);
                }
                else
                {
                    // handle no policysynchronization attribute like cache policy
                    HandlePolicyDoNotHavePolicySynchronizationAttribute(policyName);
                }
            }
            else
            {
                // handle policy name or property name null or empty
                HandlePolicyNameOrPropertyNameNullOrEmpty(policyName, propertyName);
            }
        }

        /// <summary>
        /// Both services receive the same batch, TestEng first. If that delivery throws, TxEng is
        /// not attempted.
        /// </summary>
        protected virtual void DispatchToMicroservices(IReadOnlyDictionary<String, String> policySettingsToSync)
        {
            var testEngUpdate = UpdatePoliciesMessageFactory.Create(MicroserviceDirectory.TestEng, policySettingsToSync);
            MessageDispatcher.DeliverMessage(testEngUpdate);

            var txEngUpdate = UpdatePoliciesMessageFactory.Create(MicroserviceDirectory.TxEng, policySettingsToSync);
            MessageDispatcher.DeliverMessage(txEngUpdate);
        }

        /// <summary>
        /// Keeps entries whose key starts with a registered name plus the delimiter. For a registry
        /// of {"SessionEng"}, "SessionEngine" plus the delimiter plus "X" is not kept. The query is
        /// lazy and runs when the constructor builds the ConcurrentDictionary.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<String, String>> GetInitialPolicyEntriesToSynchronize()
        {
            var policyPrefixes = PolicyClassRegistry.Select(prefix => prefix + SystemPolicy.ConfigurationEntryPolicyValueDelimiter);

            var policyEntriesToSync = PolicyDictionary.GetEnumerable()
                .Where(policyEntry => policyPrefixes.Any(prefix => policyEntry.Key.StartsWith(prefix)));

            return policyEntriesToSync;
        }

        protected virtual IEnumerable<String> GetPolicyNamesWithInterfaceAssignedAttributePolicySynchronization()
        {
            // Materialized once so both from clauses below reuse the same type list instead of
            // scanning the assemblies again.
            var assemblies = ReflectionUtility.GetEntryAssemblyDependentAssemblies().SelectMany(asm => asm.GetTypes()).ToList();

            // Pairs each attributed interface with every non-public class that implements it. The
            // class name is cut at the delimiter and "Policy" is removed, so a class named
            // "SessionEngPolicy" yields "SessionEng".
            var policySynchronizedInterfacePairs =
                from type in assemblies
                where type.IsInterface
                    && type.CustomAttributes.Any(a => a.AttributeType == typeof(PolicySynchronizationAttribute))
                from classType in assemblies
                where classType.IsClass
                    && classType.IsNotPublic
                    && type.IsAssignableFrom(classType)

                select classType.Name.Split(SystemPolicy.ConfigurationEntryPolicyValueDelimiter)[0].Replace("Policy", String.Empty);

            return policySynchronizedInterfacePairs;
        }

        protected virtual void HandleCancellation(OperationCanceledException canceledEx)
        { }

        protected virtual void HandlePolicyDoNotHavePolicySynchronizationAttribute(String policyName)
        { }

        protected virtual void HandlePolicyNameOrPropertyNameNullOrEmpty(String policyName, String propertyName)
        { }


        /// <summary>
        /// Changes recorded after the swap go into the new dictionary and belong to the next batch.
        /// </summary>
        protected virtual IReadOnlyDictionary<String, String> ResetPolicySettingsToSync()
        {
            var policySettingsToSync = PolicyClassAndProperties;

            PolicyClassAndProperties = new ConcurrentDictionary<string, string>();

            return policySettingsToSync;
        }

        protected virtual void SendUpdatedPolicyMessage()
        {
            try
            {
                // When the callback was triggered by outer cancellation, the batch is neither
                // swapped nor sent.
                CancellationToken.Token.ThrowIfCancellationRequested();

                var policySettingsToSync = ResetPolicySettingsToSync();

                DispatchToMicroservices(policySettingsToSync);
            }
            catch (OperationCanceledException ex)
            {
                HandleCancellation(ex);
            }
        }

        protected virtual ISet<String> GetPolicyClassHashSetRegistry()
        {
            var hashedPolicyClassAndPropertyPair = GetPolicyNamesWithInterfaceAssignedAttributePolicySynchronization();

            // The HashSet drops duplicate names. A null query result gives an empty registry, so
            // no change is ever batched.
            ISet<String> hashedPolicyClassAndPropertyPairSet = new HashSet<String>(hashedPolicyClassAndPropertyPair ?? Enumerable.Empty<String>());

            return hashedPolicyClassAndPropertyPairSet;
        }
    }
}
