/*
 * Base class for a service's main logic. RunAsync resolves a MicroserviceController, opens this
 * process's four standard channels, runs the subclass's RunServiceAsync to completion and then
 * tears everything down. The channel properties are set only while RunAsync is running and are
 * null before and after it. Process exit is routed to StopMicroservice, which asks the controller
 * to stop, so a subclass that overrides either hook decides how shutdown is signalled. The
 * returned state comes from the controller, with Running reported as Stopped.
 */
using Autofac;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess.Internal;
using System;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.MicroserviceProcess
{
    public abstract class Microservice
        : IMicroservice
    {
        protected abstract Task RunServiceAsync (ILifetimeScope globalScope);

        protected IMessageChannel ControlChannel { get; private set; }

        protected IMessageChannel OperationsChannel { get; private set; }

        protected IMessageChannel OutputChannel { get; private set; }

        protected IMessageChannel InvalidChannel { get; private set; }

        protected IAgentLogger Logger { get; }

        private IMicroserviceController Controller { get; set; }

        /// <summary>
        /// The logger is requested with the Microservice type argument, whichever subclass is being
        /// constructed.
        /// </summary>
        protected Microservice (IAgentLoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
                throw new ArgumentNullException (nameof (loggerFactory));

            Logger = loggerFactory.CreateLogger<Microservice> ();
        }

        async Task<MicroserviceStates> IMicroservice.RunAsync (ILifetimeScope globalScope)
        {
            // Controller has to be resolved before the ProcessExit handler is attached, because
            // that handler calls Controller.DoStop.
            Controller = globalScope.Resolve<MicroserviceController> ();

            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

            MicroserviceStates returnValue = MicroserviceStates.Stopped;

            Controller.DoStart ();

            var messagingProvider = globalScope.Resolve<IMessagingProvider> ();

            // Each channel name is this process's own address, a dot, then the channel kind.
            // Control and Operations are opened as inputs, and Output and Invalid as broadcast
            // outputs.
            ControlChannel = messagingProvider.OpenChannel ($"{MicroserviceAddress.Self.Value}.{StandardChannels.Control}",
                ChannelDirectionFlags.Input | ChannelDirectionFlags.Broadcast);

            OperationsChannel = messagingProvider.OpenChannel ($"{MicroserviceAddress.Self.Value}.{StandardChannels.Operations}",
                ChannelDirectionFlags.Input | ChannelDirectionFlags.PointToPoint);

            OutputChannel = messagingProvider.OpenChannel ($"{MicroserviceAddress.Self.Value}.{StandardChannels.Output}",
                ChannelDirectionFlags.Output | ChannelDirectionFlags.Broadcast);

            InvalidChannel = messagingProvider.OpenChannel ($"{MicroserviceAddress.Self.Value}.{StandardChannels.Invalid}",
                ChannelDirectionFlags.Output | ChannelDirectionFlags.Broadcast);

            try
            {
                // Microservice may have been instructed to halt before it
                // got to its main logic level. If that's the case, just skip to the
                // end.

                if (!Controller.Token.IsCancellationRequested)
                    RunServiceAsync (globalScope).Wait ();

                // RunServiceAsync is waited on synchronously, so a failure surfaces here as an
                // AggregateException. That skips this state read and leaves the finally block to
                // clear the channels and unhook the handler.
                returnValue = Controller.State;

                if (returnValue == MicroserviceStates.Running)
                    returnValue = MicroserviceStates.Stopped;
            }
            finally
            {
                ControlChannel = null;
                OperationsChannel = null;
                OutputChannel = null;
                InvalidChannel = null;

                // The token always ends up cancelled, whether the run finished normally, threw, or
                // was stopped earlier.
                if (!Controller.Token.IsCancellationRequested)
                    Controller.Cancel ();

                AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
            }

            await Task.CompletedTask;

            return returnValue;
        }

        protected virtual void CurrentDomain_ProcessExit (object sender, EventArgs a) => StopMicroservice ();

        protected virtual void StopMicroservice () => Controller.DoStop ();
    }
}
