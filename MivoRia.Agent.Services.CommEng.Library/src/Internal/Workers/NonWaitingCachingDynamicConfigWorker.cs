/*
 * Makes the caching dynamic-config worker always allow requests. It adds no other logic, and its
 * constructor forwards every dependency unchanged to CachingDynamicConfigWorker.
 */
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    internal class NonWaitingCachingDynamicConfigWorker : CachingDynamicConfigWorker
    {
        /// <summary>
        /// Returns a constant true, with no state consulted, so inherited logic that reads this
        /// property always sees a request as allowed.
        /// </summary>
        protected override bool CanMakeRequest => true;

        /// <summary>
        /// The parameters are passed to the base constructor in the same order and nothing is
        /// stored locally, so the base class owns all of these dependencies.
        /// </summary>
        public NonWaitingCachingDynamicConfigWorker(ICancellationToken cancellationToken, IDynamicResponseMessagingGateway dynamicResponseMessagingGateway, IRepeatingTask repeatingTask, Interfaces.Messages.ICoreServerRequestContentMessageFactory requestContentMessageFactory, IDynamicConfigWorkerPolicy2 workerPolicy, ICoreServersPolicy coreServersPolicy, IDynamicConfigState dynamicConfigState, IActivationTokenHolder2 activationTokenHolder, IActivationTokenHolderPolicy activationTokenHolderPolicy, IApplicationDirectoriesPolicy applicationDirectoriesPolicy, IFileSystem fileSystem, IDynamicConfigPostDataBuilder dynamicConfigPostDataBuilder, ICommEngPolicy commEngPolicy) : base(cancellationToken, dynamicResponseMessagingGateway, repeatingTask, requestContentMessageFactory, workerPolicy, coreServersPolicy, dynamicConfigState, activationTokenHolder, activationTokenHolderPolicy, applicationDirectoriesPolicy, fileSystem, dynamicConfigPostDataBuilder, commEngPolicy)
        {
        }
    }
}
