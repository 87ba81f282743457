/*
 * Supplies the native shared-library file name prefix and extension used by the plugin loader,
 * which loads external plugin assemblies and resolves their dependencies. The interface is
 * internal, so only code in this assembly can read these settings. The two values differ in what
 * they allow: the extension may be neither null nor empty, while the prefix may be empty on
 * platforms that use none but may never be null.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    [PolicyDescription("Settings that control the PluginLoader class operation that is " +
        "responsible for loading the external plug-in assemblies and resolving their dependencies.")]
    internal interface IPluginLoaderPolicy
    {
        [PolicyDescription("Provides the platform-specific file extension for a native dynamic/shared " +
            "library. Note that platform suffices can be used in with this entry and the one matching the " +
            "current execution platform will be automatically selected as the setting override. " +
            "This setting cannot be an empty or null string.")]
        string LibraryNameExtension { get; }

        [PolicyDescription("Provides the platform-specific filename prefix (if any) for a " +
            "native dynamic/shared library. For platforms not requiring a prefix, this will be " +
            "an empty string.  Note that platform suffices can be used in with this entry and the " +
            "one matching the current execution platform will be automatically selected as the setting override. " +
            "This setting cannot be a null string.")]
        string LibraryNamePrefix { get; }
    }
}
