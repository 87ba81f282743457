/*
 * Returns a logger for a core server family. isLegacy defaults to false, so a caller that omits it
 * passes false.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal interface ICoreCommunicationLoggerProvider
{
    IAgentLogger GetLogger(CoreServerFamily serverFamily, bool isLegacy = false);
}
