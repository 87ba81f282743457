/*
 * Shared string constants for the custom test monitor; MonitorName labels both the session base
 * and the argument errors raised by the policy.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal static class Constants
    {
        public const string MonitorName = "MivoRia Custom Test Monitor";
        /// <summary>
        /// Matches the cp-shell prefix used by this monitor's capability and metric keys.
        /// </summary>
        public const string MonitorSchemeId = "cp-shell";

        public const string MaskedData = "********";

        public const string ScriptFileNameKey = "shell_command_file_name";
        public const string ScriptPermissionsLinux = "UserExecute, UserRead";

        public const string ScriptParamEnvVarPrefix = "CP_UNSAFE_VAR_";

        public const string EnforceTestFailureString = "EnforceTestFailure";
    }
}
