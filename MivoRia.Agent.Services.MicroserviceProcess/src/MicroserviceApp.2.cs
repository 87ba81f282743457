/*
 * Wraps the process run in a restart loop. It hooks handlers for unhandled and unobserved task
 * exceptions and builds a container from the default config file. Each pass runs the
 * IMicroserviceApplication in a fresh lifetime until its final state is something other than
 * Reset. AppInstance is shared between the loop and the handlers. While it is set, errors go to
 * the application's own UnhandledException. Otherwise they are written to the console, debug and
 * trace outputs, and the process is ended with Environment.FailFast.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Autofac;
	using MivoRia.Agent.Foundation.Container;
	using Internal;

	public static class MicroserviceApp
	{
		public static async Task Run()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

			string configFilename = MicroserviceConfiguration.GetEntryAssemblyDefaultConfigFilename();
			Container container = Container.Initialize(configFilename);

			MicroserviceStates applicationRunState = MicroserviceStates.Stopped;

			// A Reset result starts a new lifetime from the same container; any other state ends
			// the loop.
			do
			{
				Task<MicroserviceStates> svcTask =
					container.DoLifetime
					(
						async (scope_) =>
						{
							// Replaced on each pass and left set after the loop, so the handlers
							// route errors to the latest instance.
							AppInstance = scope_.Resolve<IMicroserviceApplication>();

							AppInstance.RunAsync(scope_).Wait();

							await Task.CompletedTask;

							return AppInstance.AppState;
						}
					);

				// Blocking wait. An exception from the lifetime escapes Run as an
				// AggregateException, skipping the unhooking below.
				svcTask.Wait();

				applicationRunState = svcTask.Result;
			}
			while (applicationRunState == MicroserviceStates.Reset);

			TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

			await Task.CompletedTask;
		}

		/// <summary>
		/// Unhandled exception for the current AppDomain.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			IMicroserviceApplication svc = AppInstance;

			Exception exception = (args.ExceptionObject as Exception);
			// Heading holds the UTC time, managed thread id and FATAL when the runtime is
			// terminating, ERROR otherwise.
			string errorHeading =
				$"{DateTime.UtcNow} - ({Thread.CurrentThread.ManagedThreadId}) {(args.IsTerminating ? FatalPrefix : ErrorPrefix)}: {UnknownExceptionMessage}";

			ProcessUnhandledException(exception, errorHeading);
		}

		private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
		{
			Exception exception = args.Exception;
			string errorHeading = $"{DateTime.UtcNow} - {UnknownExceptionMessage}";

			ProcessUnhandledException(exception, errorHeading);
		}

		private static void AbortApplication(Exception exception, string message)
		{
			// FailFast ends the process at once, without running pending finally blocks or
			// finalizers.
			Environment.FailFast(message, exception);
		}

		/// <summary>
		/// Use the application provided logging mechanism, if it exists. Otherwise
		/// we resort to the other standard logging mechanisms.
		/// </summary>
		private static void ProcessUnhandledException(Exception exception, string message)
		{
			IMicroserviceApplication svc = AppInstance;

			// When an application instance exists, it alone decides what to do; the process is not
			// aborted here.
			if (svc != null) svc.UnhandledException(message, exception);
			else
			{
				WriteAlternateLogOutput(message);
				// The exception can be null when the thrown object is not an Exception, because of
				// the "as" cast above.
				if (exception != null) WriteAlternateLogOutput(exception.ToString());

				AbortApplication(exception, message);
			}
		}

		private static void WriteAlternateLogOutput(string message)
		{
			// This could be the microservice host process detecting the problem...
			Console.WriteLine(message);
			System.Diagnostics.Debug.WriteLine(message);
			System.Diagnostics.Trace.WriteLine(message);
		}

		private static IMicroserviceApplication AppInstance { get; set; }

		private const string AppTerminatingMessage = "Application terminating!";

		private const string ErrorPrefix = "ERROR";

		private const string FatalPrefix = "FATAL";

		private const string UnknownExceptionMessage = "Unhandled exception from background task!";
	}
}
