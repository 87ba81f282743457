/*
 * Process entry point that keeps restarting the microservice application for as long as it reports
 * a Reset state. Each pass opens a new container lifetime scope, resolves a fresh
 * IMicroserviceApplication into the static AppInstance, runs it synchronously and reads its
 * AppState; any other state ends the loop. Global handlers for unhandled exceptions and unobserved
 * task exceptions stay attached for the whole run. They forward to AppInstance once one exists;
 * otherwise the message is written to console, debug and trace output and the process is failed
 * fast.
 */
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.MicroserviceProcess.Internal;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.MicroserviceProcess
{
    public static class MicroserviceApp
    {
        private const string AppTerminatingMessage  = "Application terminating!";
        private const string ErrorPrefix            = "ERROR";
        private const string FatalPrefix            = "FATAL";
        private const string UnknownExceptionMessage = "Unhandled exception from background task!";

        private static IMicroserviceApplication AppInstance  { get; set; }

        public static async  Task Run()
        {
            AppDomain.CurrentDomain.UnhandledException +=
                CurrentDomain_UnhandledException;

            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            var configFilename = MicroserviceConfiguration.GetEntryAssemblyDefaultConfigFilename ();

            var container = Container.Initialize (configFilename);

            var applicationRunState = MicroserviceStates.Stopped;

            do
            {
                // Both the run and the AppState read happen inside the scope callback, so the
                // state is captured before that scope ends.
                var svcTask = container.DoLifetime (async scope_ =>
                {
                    AppInstance = scope_.Resolve<IMicroserviceApplication> ();
                    AppInstance.RunAsync (scope_).Wait ();
                    await Task.CompletedTask;
                    return AppInstance.AppState;
                });

                // We need to recover the result value to know why the
                // shutdown occurred.

                svcTask.Wait ();

                // A failed pass throws here as an AggregateException raised by Wait, which ends
                // Run.
                applicationRunState = svcTask.Result;
            }
            while (applicationRunState == MicroserviceStates.Reset);

            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;

            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            await Task.CompletedTask;
        }

        private static void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
        {
            var appInstance = AppInstance;

            var exception = e.ExceptionObject as Exception;

            // The prefix is FATAL when the runtime reports that the process is terminating, and
            // ERROR otherwise; the managed thread id is included.
            var message = $"{DateTime.UtcNow} - ({Thread.CurrentThread.ManagedThreadId}) {(e.IsTerminating ? FatalPrefix : ErrorPrefix)}: {UnknownExceptionMessage}";

            ProcessUnhandledException (exception, message);
        }

        private static void TaskScheduler_UnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs e)
        {
            var exception = e.Exception;

            var message = $"{DateTime.UtcNow} - {UnknownExceptionMessage}";

            ProcessUnhandledException (exception, message);
        }

        private static void AbortApplication (Exception exception, string message) => Environment.FailFast (message, exception);

        private static void ProcessUnhandledException (Exception exception, string message)
        {
            // AppInstance is read once, so the null check and the call use the same reference. It
            // is null only until the first pass resolves an application, and it is never cleared
            // afterwards.
            var appInstance = AppInstance;

            if (appInstance != null)
                appInstance.UnhandledException (message, exception);
            else
            {
                WriteAlternateLogOutput (message);

                if (exception != null)
                    WriteAlternateLogOutput (exception.ToString ());

                // FailFast ends the process at once, after the message and exception text have
                // been written to the three outputs.
                AbortApplication (exception, message);
            }
        }

        private static void WriteAlternateLogOutput (string message)
        {
            Console.WriteLine (message);
            Debug.WriteLine (message);
            Trace.WriteLine (message);
        }
    }
}
