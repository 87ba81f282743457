/*
 * Compile-time strings shared by the plugin: its display name and scheme id, a mask, a JSON key,
 * Linux permission text, an environment-variable name prefix and a failure marker.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal;

static class Constants
{
    public const string MonitorName = "MivoRia Custom Test Monitor";
    public const string MonitorSchemeId = "cp-shell";
    public const string MaskedData = "********";
    public const string ScriptFileNameKey = "shell_command_file_name";
    public const string ScriptPermissionsLinux = "UserExecute, UserRead";

    public const string ScriptParamEnvVarPrefix = "CP_UNSAFE_VAR_";

    public const string EnforceTestFailureString =
        "EnforceTestFailure";
}
