/*
 * Keeps the agent's activation token and machine identity, choosing storage by the standalone
 * gateway mode flag read once from the CommEng policy at construction. Outside that mode the token
 * lives in the microservice state repository under one fixed key, so each read goes to the
 * repository and a stored value is shared with anything else reading that key. In that mode it
 * lives only in a property of this instance. The read-only view and the mutable interfaces share
 * the same backing, so a set or discard is seen by the next read.
 */
using System;

using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;

using MicroserviceProcessState = MivoRia.Agent.Services.MicroserviceProcess.Interfaces.State;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Entities
{
    internal class ActivationTokenHolder : IActivationTokenHolder2, IActivationTokenHolder2Mutable
    {
        protected MicroserviceProcessState::IMicroserviceStateRepository StateRepository { get; }
        protected IRepositoryCriteria<string> ActivationTokenKey { get; }
        protected bool StandaloneGatewayModeEnabled { get; }

        /// <summary>
        /// Used only in standalone gateway mode; it starts Invalid, so a read before any set
        /// returns Invalid.
        /// </summary>
        protected ActivationToken StandaloneGatewayModeActivationToken { get; set; } = ActivationToken.Invalid;

        public ActivationTokenHolder(ICommEngPolicy commEngPolicy, INodePolicy3 nodePolicy, MicroserviceProcessState::IMicroserviceStateRepository stateRepository, MicroserviceProcessState::IMicroserviceStateRepositoryCriteriaFactory criteriaFactory)
        {
            if ( commEngPolicy == null ) throw new ArgumentNullException(nameof(commEngPolicy));
            if ( nodePolicy    == null ) throw new ArgumentNullException(nameof(nodePolicy));
            if ( criteriaFactory == null ) throw new ArgumentNullException(nameof(criteriaFactory));

            StateRepository = stateRepository ?? throw new ArgumentNullException(nameof(stateRepository));

            ActivationTokenKey = criteriaFactory.Create( "ActivationTokenHolder-ActivationToken" );
            StandaloneGatewayModeEnabled = commEngPolicy.StandaloneGatewayModeEnabled;

            // In standalone gateway mode no identity comes from the node policy: the id starts
            // Invalid and the name null until set through the mutable interface.
            MachineId   = !StandaloneGatewayModeEnabled ? nodePolicy.InstanceId   : MachineId.Invalid;
            MachineName = !StandaloneGatewayModeEnabled ? nodePolicy.InstanceName : null;
        }

        public ActivationToken ActivationToken
        {
            get
            {
                var currentToken = ActivationToken.Invalid;

                if ( !StandaloneGatewayModeEnabled )
                {
                    // A missing key leaves the result Invalid; nothing is cached, so every read
                    // queries the repository again.
                    if ( StateRepository.TryGet( ActivationTokenKey, out string activationToken ) ) currentToken = new ActivationToken(activationToken);
                }
                else currentToken = StandaloneGatewayModeActivationToken;

                return currentToken;
            }
        }

        ActivationToken IActivationTokenHolderMutable.ActivationToken
        {
            get => ActivationToken;
            set
            {
                // Invalid is refused in both modes, so DiscardActivationToken is the only way to
                // clear the token.
                if ( value == ActivationToken.Invalid ) throw new ArgumentOutOfRangeException(nameof(value));

                if ( !StandaloneGatewayModeEnabled ) StateRepository.Store( ActivationTokenKey, (string)value );
                else StandaloneGatewayModeActivationToken = value;
            }
        }

        void IActivationTokenHolderMutable.DiscardActivationToken()
        {
            if ( !StandaloneGatewayModeEnabled ) StateRepository.TryRemove( ActivationTokenKey );
            else StandaloneGatewayModeActivationToken = ActivationToken.Invalid;
        }

        public MachineId MachineId { get; private set; }

        public string MachineName { get; private set; }

        MachineId IActivationTokenHolder2Mutable.MachineId { get => MachineId; set => MachineId = value; }

        string IActivationTokenHolder2Mutable.MachineName { get => MachineName; set => MachineName = value; }
    }
}
