/*
 * Builds one shared chain of network-outage objects, each created lazily on first use and then
 * reused. Requesting the test-results filter builds the detection-enabled decorator; its
 * construction forces the notification decorator, which in turn forces the detector filter. Each
 * object takes its policy from its own lazy holder. The notification decorator handed out by the
 * notify interface is therefore the same instance that sits inside the detection-enabled
 * decorator.
 */
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Policies;
using System;

namespace MivoRia.Hawk.Synthetic.Library.Factories
{
    extern alias CommonCore;

    public class GlobalObjectFactory : INetworkOutageDetectorFilterFactory, INotifyNetworkOutageFactory
    {
        #region Singleton

        /// <summary>
        /// Created on the first read of Instance. The default Lazy mode runs the factory at most
        /// once, even when several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<GlobalObjectFactory> LazyInstance = new Lazy<GlobalObjectFactory>(() => { return new GlobalObjectFactory(); });

        /// <summary>
        /// Typed as the notify factory only. To reach the filter factory, callers cast to
        /// INetworkOutageDetectorFilterFactory, because that interface is implemented explicitly.
        /// </summary>
        public static INotifyNetworkOutageFactory Instance => GlobalObjectFactory.LazyInstance.Value;

        #endregion Singleton

        #region Singleton Objects

        private Lazy<NetworkOutageDetectionEnabledDecorator> NetworkOutageDetectionEnabledDecoratorSingleton { get; }

        private Lazy<LegacyNetworkOutageDetectionEnabledDecoratorConfigPolicy> NetworkOutageDetectionEnabledDecoratorPolicySingleton { get; }

        private Lazy<NetworkOutageDetectorFilter> NetworkOutageDetectorSingleton { get; }

        private Lazy<LegacyNetworkOutageDetectorFilterConfigPolicy> NetworkOutageDetectorPolicySingleton { get; }

        private Lazy<NetworkOutageNotificationDecorator> NetworkOutageNotificationDecoratorSingleton { get; }

        private Lazy<LegacyNetworkOutageNotificationDecoratorConfigPolicy> NetworkOutageNotificationDecoratorPolicySingleton { get; }

        #endregion Singleton Objects

        #region Interface Methods

        /// <summary>
        /// The first call here builds the whole chain, including the notification decorator and the
        /// detector filter.
        /// </summary>
        ITestResultsFilter INetworkOutageDetectorFilterFactory.Create()
        {
            return NetworkOutageDetectionEnabledDecoratorSingleton.Value;
        }

        INotifyNetworkOutage2 INotifyNetworkOutageFactory.Create()
        {
            return NetworkOutageNotificationDecoratorSingleton.Value;
        }

        #endregion Interface Methods

        /// <summary>
        /// Only sets up the lazy holders and builds nothing. Assignment order does not matter,
        /// because the construct methods read these properties only when a Value is first
        /// requested.
        /// </summary>
        protected GlobalObjectFactory()
        {
            NetworkOutageDetectionEnabledDecoratorSingleton = new Lazy<NetworkOutageDetectionEnabledDecorator>(ConstructNetworkOutageDetectionEnabledDecorator);
            // With no factory, Lazy creates the policy through its public parameterless
            // constructor.
            NetworkOutageDetectionEnabledDecoratorPolicySingleton = new Lazy<LegacyNetworkOutageDetectionEnabledDecoratorConfigPolicy>();

            NetworkOutageDetectorSingleton = new Lazy<NetworkOutageDetectorFilter>(ConstructNetworkOutageDetector);
            NetworkOutageDetectorPolicySingleton = new Lazy<LegacyNetworkOutageDetectorFilterConfigPolicy>();

            NetworkOutageNotificationDecoratorSingleton = new Lazy<NetworkOutageNotificationDecorator>(ConstructNetworkOutageNotificationDecorator);
            NetworkOutageNotificationDecoratorPolicySingleton = new Lazy<LegacyNetworkOutageNotificationDecoratorConfigPolicy>();
        }

        private NetworkOutageDetectionEnabledDecorator ConstructNetworkOutageDetectionEnabledDecorator()
        {
            // Reading the notification singleton here shares that instance with callers of
            // INotifyNetworkOutageFactory.Create.
            return new NetworkOutageDetectionEnabledDecorator(
                NetworkOutageNotificationDecoratorSingleton.Value,
                NetworkOutageDetectionEnabledDecoratorPolicySingleton.Value,
                SyntheticNodeConfigurationJob.Instance
            );
        }

        private NetworkOutageDetectorFilter ConstructNetworkOutageDetector()
        {
            return new NetworkOutageDetectorFilter(
                NetworkOutageDetectorPolicySingleton.Value
            );
        }

        private NetworkOutageNotificationDecorator ConstructNetworkOutageNotificationDecorator()
        {
            // Reading the detector singleton here triggers its construction if it has not run yet.
            return new NetworkOutageNotificationDecorator(
                NetworkOutageDetectorSingleton.Value,
                NetworkOutageNotificationDecoratorPolicySingleton.Value,
                CommonCore::MivoRia.Common.Core.Log.LoggerSingleton.Log
            );
        }
    }
}
