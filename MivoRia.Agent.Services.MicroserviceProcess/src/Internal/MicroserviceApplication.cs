/*
 * Runs the microservice resolved from the Autofac scope and records the state it ends in. The
 * controller and policy are resolved before the run, so failures can go through
 * UnhandledException, which checks the policy and may stop via the controller. With no
 * microservice registered, the controller is stopped directly.
 */
using Autofac;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;
using System;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
	internal class MicroserviceApplication : IMicroserviceApplication
	{
		protected IMicroserviceController Controller { get; private set; }

		protected IMicroserviceApplicationPolicy Policy { get; private set; }

		public MicroserviceStates AppState { get; set; } = MicroserviceStates.Stopped;

		public async Task RunAsync( ILifetimeScope globalScope )
		{
			MicroserviceStates transitioningToState = MicroserviceStates.Stopped;

			// create and run your microservice

			if( globalScope.TryResolve( out IMicroservice microservice ) ) {
				Controller = globalScope.Resolve<IMicroserviceController>();
				Policy = globalScope.Resolve<IMicroserviceApplicationPolicy>();

				transitioningToState = MicroserviceStates.Running;
				try {
					AppState = MicroserviceStates.Running;
					// .Result blocks until the run finishes; a fault surfaces wrapped in an
					// AggregateException and is handled by the catch below.
					transitioningToState = microservice.RunAsync( globalScope ).Result;
				}
				catch( Exception ex ) {
					transitioningToState = MicroserviceStates.Stopped;
					UnhandledException( "FATAL: Unhandled exception caught! Terminating microservice.", ex );
				}
			} else {
				// Controller is resolved on this path too, so Shutdown can stop the run.
				Controller = globalScope.Resolve<IMicroserviceController>();
				string className = ReflectionUtility.GetAssemblyDirectoryAndClassName().Item2;
				Shutdown( "FATAL: No registered object exists for " + className + ". Check your microservice configuration file." );
			}

			// On the missing-microservice path transitioningToState is still Stopped, so AppState
			// ends Stopped.
			AppState = transitioningToState;

			await Task.CompletedTask;
		}

		public virtual void UnhandledException( string reason, Exception exception )
		{
			if( Policy.TerminateOnUnhandledException )
				Shutdown( "unhandled exception" );
		}

		protected virtual void Shutdown( string reason )
		{
			Controller.DoStop();
		}
	}
}
