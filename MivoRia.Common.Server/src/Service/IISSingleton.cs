/*
 * Keeps the IIS site and virtual directory names as static settings and passes them, with two
 * derived paths, to IISUtility to set up a reverse proxy. AddParameters registers config
 * parameters whose setters overwrite those statics, so the values applied before
 * ConfigureReverseProxy runs are the ones IIS gets. Init creates the one instance exposed by
 * Instance, and a second call throws.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.IO;

namespace MivoRia.Common.Server.Service
{
    public class IISSingleton
    {
        private const string ParameterSiteName = "IISSiteName";
        private const string ParameterSiteNameDescription = "The name of the IIS site that the web-service will be under.";
        private const string ParameterSiteNameDefault = "Default Web Site";
        private const string ParameterVirtualDirectoryName = "IISVirtualDirectoryName";
        private const string ParameterVirtualDirectoryDescription = "The name of the IIS virtual directory for the web-service.";
        private const string ParameterVirtualDirectoryDefault = "virtual-dir";
      
        /// <summary>
        /// These are static so the setters bound in AddParameters can update them before Init has
        /// created any instance. They start at the parameter defaults.
        /// </summary>
        private static string _siteName = ParameterSiteNameDefault;
        private static string _virtualDirectoryName = ParameterVirtualDirectoryDefault;

        private const string BaseConfigFileName = "iis.config";
        private const string PhysicalDirectoryName = "iis";

        public static IISSingleton Instance { get; private set; }

        /// <summary>
        /// With no RootDirectory the result is the relative path "iis", which file APIs resolve
        /// against the process's current directory.
        /// </summary>
        private string PhysicalPath => FileUtility.RootDirectory == null ? PhysicalDirectoryName : Path.Combine(FileUtility.RootDirectory, PhysicalDirectoryName);
        /// <summary>
        /// The base config comes from the application's own base directory, not from RootDirectory.
        /// </summary>
        private string BaseConfigPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BaseConfigFileName);

        private IISSingleton()
        {
        }

        public static IISSingleton Init()
        {
            if (Instance == null)
            {
                var singleton = new IISSingleton();
                Instance = singleton;
                return singleton;
            }
            else
            {
                // Init is one-shot: once Instance is set, every later call ends here.
                throw new SingletonAlreadyInitializedException(nameof(IISSingleton));
            }
        }

        /// <summary>
        /// Adds the settings for the IIS settings to a list of parameters
        /// </summary>
        /// <param name="parameters"></param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new StringConfigParameter(ParameterSiteName, ParameterSiteNameDescription, ParameterSiteNameDefault, x => _siteName = x));
            parameters.Add(new StringConfigParameter(ParameterVirtualDirectoryName, ParameterVirtualDirectoryDescription, ParameterVirtualDirectoryDefault,
                x => _virtualDirectoryName = x));
        }

        public void ConfigureReverseProxy(string redirectUrl, bool shouldUseHttps, bool shouldIgnoreCommonName, bool includeVirtualDirectoryInRedirectUrl, ILogger log = null)
        {
            IISUtility.ConfigureReverseProxy(_siteName, _virtualDirectoryName, PhysicalPath, BaseConfigPath, redirectUrl, shouldUseHttps, shouldIgnoreCommonName, includeVirtualDirectoryInRedirectUrl, log);
        }
    }
}
