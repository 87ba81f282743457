/*
 * Builds the default configuration path by appending ".config.json" to the name returned by
 * ReflectionUtility.GetAssemblyDirectoryAndClassName. That file name is combined with the returned
 * directory; for example, directory "C:\app" and name "Worker" give "C:\app\Worker.config.json".
 */
namespace MivoRia.Agent.Services.MicroserviceProcess
{
	using System.IO;
	using MivoRia.Agent.Foundation.Object;

	/************************************************************************************************************|
	 **                                          MicroserviceConfiguration                                     **|
	\************************************************************************************************************/

	public class MicroserviceConfiguration
	{
		public static string GetEntryAssemblyDefaultConfigFilename()
		{
			(string dir, string name) = ReflectionUtility.GetAssemblyDirectoryAndClassName();

			string simpleName = name + DefaultConfigFileExtension;
			return Path.Combine(dir, simpleName);
		}

		public static readonly string DefaultConfigFileExtension = ".config.json";
	}
}
