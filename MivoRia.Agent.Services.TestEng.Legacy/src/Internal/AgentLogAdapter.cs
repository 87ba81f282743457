using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// The legacy ILogger that the TestEng legacy components take, writing through the agent's own
    /// logger. Debug lines pass only while AllowDebug is set.
    /// </summary>
    internal class AgentLogAdapter : HarmonyLogAdapter
    {
        private readonly IAgentLogger _logger;

        public AgentLogAdapter(IAgentLoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<AgentLogAdapter>();
        }

        public override void LogMsg(string level, string context, string message)
        {
            switch (level)
            {
                case "E":
                case "F":
                    _logger.Error("{Message}", message);
                    break;
                case "W":
                    _logger.Warning("{Message}", message);
                    break;
                case "D" when !AllowDebug:
                    break;
                default:
                    _logger.Info("{Message}", message);
                    break;
            }
        }
    }
}
