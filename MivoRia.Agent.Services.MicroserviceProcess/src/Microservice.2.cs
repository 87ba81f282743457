/*
 * Runs a derived service inside a container lifetime scope. RunAsync resolves the controller,
 * starts it and opens four channels named after this service's own address. It then blocks on
 * RunServiceAsync unless cancellation was already requested. The finally block clears the channel
 * properties, cancels the controller if needed and unhooks the process-exit handler. So the
 * channel properties are non-null only while a run is in progress, and a process exit during the
 * run reaches the controller through StopMicroservice.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess
{
	using System;
	using System.Threading.Tasks;
	using Autofac;
	using MivoRia.Agent.Services.Messages;
	using Internal;

	/************************************************************************************************************|
	 **                                               Microservice                                             **|
	\************************************************************************************************************/

	public abstract class Microservice : IMicroservice
	{
		protected abstract Task RunServiceAsync(ILifetimeScope globalScope);

		async Task<MicroserviceStates> IMicroservice.RunAsync(ILifetimeScope globalScope)
		{
			MicroserviceController controller = globalScope.Resolve<MicroserviceController>();
			// Kept so StopMicroservice can reach the controller from the process-exit handler
			// hooked just below.
			Controller = controller;

			AppDomain.CurrentDomain.ProcessExit += this.CurrentDomain_ProcessExit;

			MicroserviceStates state = MicroserviceStates.Stopped;

			controller.DoStart();

			IMessagingProvider messaging = globalScope.Resolve<IMessagingProvider>();
			// Names follow "<own address>.<suffix>", so address "svc" gives "svc.Control". Control
			// is broadcast input and Operations is point-to-point input; Output and Invalid are
			// broadcast output.
			ControlChannel = messaging.OpenChannel($"{MicroserviceAddress.Self.Value}.Control", ChannelDirectionFlags.Input | ChannelDirectionFlags.Broadcast);
			OperationsChannel = messaging.OpenChannel($"{MicroserviceAddress.Self.Value}.Operations", ChannelDirectionFlags.Input | ChannelDirectionFlags.PointToPoint);
			OutputChannel = messaging.OpenChannel($"{MicroserviceAddress.Self.Value}.Output", ChannelDirectionFlags.Output | ChannelDirectionFlags.Broadcast);
			InvalidChannel = messaging.OpenChannel($"{MicroserviceAddress.Self.Value}.Invalid", ChannelDirectionFlags.Output | ChannelDirectionFlags.Broadcast);

			try
			{
				// If cancellation was already requested, the service body is skipped and the state
				// comes straight from the controller.
				if (!controller.Token.IsCancellationRequested)
				{
					// Blocks the calling thread. A failure surfaces as an AggregateException, and
					// the finally block still runs.
					this.RunServiceAsync(globalScope).Wait();
				}

				state = controller.State;
				// A run that ends while still Running is reported as Stopped; other states such as
				// Reset pass through to the caller.
				if (state == MicroserviceStates.Running) state = MicroserviceStates.Stopped;
			}
			finally
			{
				this.ControlChannel = null;
				this.OperationsChannel = null;
				this.OutputChannel = null;
				this.InvalidChannel = null;

				// Leaves the token cancelled after every run, whether it ended normally or by
				// exception.
				if (!controller.Token.IsCancellationRequested) controller.Cancel();

				AppDomain.CurrentDomain.ProcessExit -= this.CurrentDomain_ProcessExit;
			}

			// Nothing else is awaited, so the method completes synchronously.
			await Task.CompletedTask;

			return state;
		}

		/// <summary>
		/// invoked when the application terminates, e.g.,process exit
		/// Microservice based plugins/add-ins will override to perform actions
		/// when the assembly containing the plugin is about to be unloaded.
		/// for example technologies to shutdown to cleanup.
		/// </summary>
		protected virtual void CurrentDomain_ProcessExit(object sender, EventArgs a)
		{
			StopMicroservice();
		}

		/// <summary>
		/// Relies on Controller having been set by RunAsync.
		/// </summary>
		protected virtual void StopMicroservice() => Controller.DoStop();

		protected IMessageChannel ControlChannel { get; private set; }

		protected IMessageChannel OperationsChannel { get; private set; }

		protected IMessageChannel OutputChannel { get; private set; }

		protected IMessageChannel InvalidChannel { get; private set; }

		private IMicroserviceController Controller { get; set; }
	}
}
