/*
 * Builds the default configuration path by appending .config.json to the name that
 * ReflectionUtility returns and joining it with the returned directory. For example, the name
 * Worker gives Worker.config.json in that directory.
 */
using MivoRia.Agent.Foundation.Object;
using System.IO;

namespace MivoRia.Agent.Services.MicroserviceProcess
{
    public class MicroserviceConfiguration
    {
        public static readonly string DefaultConfigFileExtension = ".config.json";

        public static string GetEntryAssemblyDefaultConfigFilename ()
        {
            var (assemblyDir, assemblyName) = ReflectionUtility.GetAssemblyDirectoryAndClassName ();

            var configFileName = assemblyName + DefaultConfigFileExtension;

            return Path.Combine (assemblyDir, configFileName);
        }
    }
}
