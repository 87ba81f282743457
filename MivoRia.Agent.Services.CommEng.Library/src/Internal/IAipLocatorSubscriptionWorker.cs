/*
 * Declares a worker that holds a subscriber address, a version string and a file timestamp.
 * UpdateState sets all three together, the three properties read them back, and Start takes no
 * arguments.
 */
using MivoRia.Agent.Services.Messages;
using System;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal interface IAipLocatorSubscriptionWorker
    {
        DateTime CurrentFileTimestamp { get; }
        string CurrentVersionString { get; }
        MicroserviceAddress CurrentSubscriber { get; }

        void Start();
        void UpdateState(MicroserviceAddress subscriberAddress, string currentVersionString, DateTime currentFileTimestamp);
    }
}
