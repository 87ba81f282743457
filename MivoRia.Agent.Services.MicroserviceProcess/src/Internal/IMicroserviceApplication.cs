using System;
using System.Threading.Tasks;
using Autofac;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
  /// <summary>
  /// The abstract process instance running a microservice.
  /// </summary>
  internal interface IMicroserviceApplication
  {
    /// <summary>
    /// The application's runtime state.
    /// </summary>
    MicroserviceStates AppState { get; }

    /// <summary>
    /// Run the application.
    /// </summary>
    Task RunAsync( ILifetimeScope globalScope );

    // handle unexpected exception coming from some library, thread or async task by trapping it in a global try/catch wherein
    // the exception is caught and execution reverts back to the specificed method where the typical flow of control resumes with no disruption until the next command is run
    void UnhandledException( string reason, Exception exception );
  }
}
