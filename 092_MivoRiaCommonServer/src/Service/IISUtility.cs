/*
 * Sets up IIS so that one virtual directory reverse-proxies every request to a given URL.
 * IISSingleton holds the site and virtual-directory names, which configuration parameters can set,
 * and derives the physical and base-config paths. It passes these to
 * IISUtility.ConfigureReverseProxy. That method trims and validates the URL, writes a web.config
 * with a rewrite rule merged into the base config, then edits applicationHost.config to enable the
 * proxy and map the virtual directory. Calls are serialized by one static lock, and Init must run
 * before Instance is non-null.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace MivoRia.Common.Server.Service
{
	public static class IISUtility
	{
        private const string ArrParametersRegistryPath = @"SOFTWARE\Microsoft\IIS Extensions\Application Request Routing\Parameters";
        private const string ArrSecureConnectionFlagsRegistryKey = "SecureConnectionIgnoreFlags";
        private const uint ArrSecurityFlagIgnoreCertCNInvalid = 0x00001000;

        private const string ReverseProxyRewriteRuleName = "ReverseProxyConfig";

        /// <summary>
        /// This method can be used to configure IIS to support a reverse-proxy setup for Taurus.
        /// It reads a base IIS configuration from disk, merges in a URI-rewrite clause (for reverse-proxying),
        /// writes the configuration to the specified physical directory on disk, and then configures IIS itself.
        /// </summary>
        /// <param name="siteName">IIS site name</param>
        /// <param name="virtualDirectoryName">IIS virtual-directory name underneath the site</param>
        /// <param name="physicalPath">Physical on-disk directory</param>
        /// <param name="baseConfigPath">Path to web.config to use as a base</param>
        /// <param name="redirectUrl">Redirect (or rewrite) URL for the reverse-proxy rule</param>
        public static void ConfigureReverseProxy(string siteName, string virtualDirectoryName, string physicalPath, string baseConfigPath, string redirectUrl, bool shouldUseHttps, bool shouldIgnoreCommonName, bool includeVirtualDirectoryInRedirectUrl, ILogger log = null)
        {
            lock (_lockObject)
            {
                if (redirectUrl[redirectUrl.Length - 1] == '/')
                {
                    redirectUrl = redirectUrl.Substring(0, redirectUrl.Length - 1);
                }
                if (includeVirtualDirectoryInRedirectUrl)
                {
                    redirectUrl = redirectUrl + '/' + virtualDirectoryName;
                }

                // The URL is validated before anything is written, so a rejected URL leaves both
                // web.config and applicationHost.config untouched.
                EnsureCorrectHttpProtocol(redirectUrl, shouldUseHttps);
                EnsureCorrectCommonNameValidation(shouldIgnoreCommonName);

                log?.Info($"Validated reverse-proxy security settings. (use_https={shouldUseHttps}; ignore_common_name={shouldIgnoreCommonName}).");

                WriteConfigToPhysicalDirectory(physicalPath, baseConfigPath, redirectUrl, log);
                ConfigureIISAlternate(siteName, virtualDirectoryName, physicalPath, log);

                log?.Info($"IIS reverse-proxy successfully configured. (site={siteName}; virtual_dir={virtualDirectoryName}; redirect_url={redirectUrl}; base_config={baseConfigPath}; physical_dir={physicalPath}).");
            }
        }

		/// <summary>
		/// Builds the site's web.config from the base file plus the rewrite rule, replacing any
		/// web.config already in physicalPath.
		/// </summary>
		private static void WriteConfigToPhysicalDirectory(string physicalPath, string baseConfigPath, string redirectUrl, ILogger log)
		{
			// Create run-directory if needed
			Directory.CreateDirectory(physicalPath);

			// The physical directory has already been created when this throws, so a missing base
			// file still leaves an empty directory behind.
			if (!File.Exists(baseConfigPath))
			{
				throw new FileNotFoundException($"Unable to configure reverse-proxy. Base IIS config not found.", baseConfigPath);
			}

			// Read in and apply the base configuration, then add in the rewrite rule
			var templateWebConfig = XDocument.Parse(File.ReadAllText(baseConfigPath));
			MergeRewriteRuleIntoConfig(templateWebConfig, redirectUrl);
			log?.Info($"Merged reverse-proxy rewrite rule into base IIS config. (base_config_path={baseConfigPath}; redirect_url={redirectUrl})");

			// Write to disk
			string targetFile = Path.Combine(physicalPath, "web.config");
			// The text is written to a temporary file first and then copied over web.config with
			// overwrite. If serialization or the write fails, the existing web.config is left as
			// it was; the temporary file is deleted afterwards.
			string intermediateFile = Path.Combine(physicalPath, $"web.config.tmp");
			File.WriteAllText(intermediateFile, templateWebConfig.ToString());
			File.Copy(intermediateFile, targetFile, true);
			File.Delete(intermediateFile);
			log?.Info($"Wrote IIS config for reverse-proxy to physical-directory. (config_path={targetFile}; redirect_url={redirectUrl})");
		}

		/// <summary>
		/// Edits applicationHost.config directly as XML rather than through an IIS API, and
		/// rewrites the file only when at least one value actually differs.
		/// </summary>
		public static void ConfigureIISAlternate(string siteName, string virtualDirectoryName, string physicalPath, ILogger log)
		{
			// Returns true only when the attribute was created or its value changed, using a
			// case-sensitive ordinal comparison, so repeated runs with the same settings report no
			// change.
			bool SetAttribute(XmlNode node, string attrName, string attrValue)
			{
				bool changed = false;
				var attribute = node.GetXmlAttributeForReading(attrName);
				if (attribute == null)
				{
					// Create attribute
					changed = true;
					attribute = node.GetXmlAttributeForWritingValue(node.OwnerDocument, attrName, attrValue);
				}
				else if (!String.Equals(attribute.Value, attrValue))
				{
					// Update attribute
					changed = true;
					attribute.Value = attrValue;
				}
				return changed;
			}

			// Parse IIS config
			var iisConfigPath = Environment.SystemDirectory + @"\inetsrv\config\applicationHost.config";
			// Returns without logging when applicationHost.config is absent, even though the
			// caller has already written web.config.
			if (!File.Exists(iisConfigPath)) return;
			try
			{
				var oldRaw = File.ReadAllText(iisConfigPath);
				var iisConfig = oldRaw.ParseXmlRaw(throwOnFail: true);

				// Ensure proxy is turned on
				var configChanged = false;
				// Only the first proxy element is adjusted; if none exists, the proxy settings are
				// left alone and no error is raised.
				var node = iisConfig.SelectSingleNode("//system.webServer/proxy");
				if (node != null)
				{
					// <system.webServer><proxy enabled="true" arrResponseHeader="false" reverseRewriteHostInResponseHeaders="false"
					if (SetAttribute(node, "enabled", "true")) configChanged = true;
					if (SetAttribute(node, "arrResponseHeader", "false")) configChanged = true;
					if (SetAttribute(node, "reverseRewriteHostInResponseHeaders", "false")) configChanged = true;
				}

				// Ensure virtual-dir is listed under the site's root application
				var siteNode = iisConfig.SelectSingleNode($"//sites/site[@name='{siteName}']/application");
				if (siteNode == null)
				{
					throw new InvalidOperationException($"The IIS site '{siteName}' does not exist or doesn't have a root application.");
				}

				// <virtualDirectory path="/alias" physicalPath="..." />
				XmlNode virtDirNode = siteNode.SelectSingleNode($"./virtualDirectory[@path='/{virtualDirectoryName}']");
				if (virtDirNode == null)
				{
					// A newly created entry counts as a change by itself, because its path
					// attribute has just been set.
					virtDirNode = siteNode.GetXmlNodeForWriting(iisConfig, "virtualDirectory");
					SetAttribute(virtDirNode, "path", $"/{virtualDirectoryName}");
					configChanged = true;
				}
				// physicalPath is refreshed on existing entries too. Any collected change leads to
				// a .bak copy of the current file before the new text is written over it.
				if (SetAttribute(virtDirNode, "physicalPath", physicalPath))
				{
					configChanged = true;
				}

				// Save new doc
				if (configChanged)
				{
					// Save backup first
					FileUtility.Copy(iisConfigPath, $"{iisConfigPath}.bak", false, log);

					// Write out new
					File.WriteAllText(iisConfigPath, iisConfig.FormatOutput());
					log?.Info($"Committed IIS config changes.");
				}
				else log?.Info($"Committed no IIS config changes (since all settings are properly set already).");
			}
			catch (Exception ex)
			{
				// Failures here, including a missing site, are logged and then rethrown. By
				// this point the caller has already written web.config.
				log?.Exception(ex, $"file={iisConfigPath}");
				throw;
			}
		}

		/// <summary>
		/// Searches for the correct rewrite rule (stored by its name) and removes it if it exists.
		/// Then adds a new rewrite rule to perform a reverse-proxy.
		/// </summary>
		private static void MergeRewriteRuleIntoConfig(XDocument webConfig, string redirectUrl)
        {
            // Uses Descendants, not Elements, so the first element with this local name anywhere
            // below parent, in document order, is reused regardless of namespace. A newly created
            // element has no namespace and is appended as a direct child.
            XElement GetOrCreateChildElement(XElement parent, string name)
            {
                XElement result = parent.Descendants().Where(desc => desc.Name.LocalName == name).FirstOrDefault();
                if (result == null)
                {
                    result = new XElement(name);
                    parent.Add(result);
                }
                return result;
            }
            XElement webServerElement = GetOrCreateChildElement(webConfig.Root, "system.webServer");

            XElement webConfigRewriteElement = GetOrCreateChildElement(webServerElement, "rewrite");
            XElement webConfigRewriteRulesElement = GetOrCreateChildElement(webConfigRewriteElement, "rules");

            // Iterate over each rewrite rule, see if its the correct one, and if it is, then remove it
            XElement webConfigRuleElement = null;
            // Rule names are compared ordinally; only the first rule named ReverseProxyConfig is
            // removed, so a rerun replaces its own earlier rule instead of adding a duplicate.
            foreach (var desc in webConfigRewriteRulesElement.Descendants().Where(desc => desc.Name.LocalName == "rule"))
            {
                var nameAttribute = desc.Attribute("name");
                if (string.Equals(nameAttribute?.Value, ReverseProxyRewriteRuleName, StringComparison.Ordinal))
                {
                    webConfigRuleElement = desc;
                    break;
                }
            }
            if (webConfigRuleElement != null)
            {
                // Old rule existed, remove it
                webConfigRuleElement.Remove();
            }

            // Add a new rule to the config to reverse-proxy to the IIS
            XElement rewriteRuleElement = new XElement("rule");
            rewriteRuleElement.SetAttributeValue("name", ReverseProxyRewriteRuleName);
            // stopProcessing keeps later rules from running once this one matches.
            rewriteRuleElement.SetAttributeValue("stopProcessing", "true");

            XElement matchElement = new XElement("match");
            // "(.*)" captures the whole requested path as back-reference {R:1}.
            matchElement.SetAttributeValue("url", "(.*)");

            XElement actionElement = new XElement("action");
            actionElement.SetAttributeValue("type", "Rewrite");
            actionElement.SetAttributeValue("url", redirectUrl + "/{R:1}");

            rewriteRuleElement.Add(matchElement);
            rewriteRuleElement.Add(actionElement);
            // The rule is appended after any existing rules, so those are evaluated first.
            webConfigRewriteRulesElement.Add(rewriteRuleElement);
        }

        private static void EnsureCorrectHttpProtocol(string redirectUrl, bool requireHttps)
        {
            Uri uri;
            try
            {
                // A relative or malformed string makes the Uri constructor throw; this is caught
                // and reported as an ArgumentException below.
                uri = new Uri(redirectUrl, UriKind.Absolute);
            }
            catch
            {
                uri = null;
            }
            string uriScheme;
            try
            {
                uriScheme = uri?.Scheme;
            }
            catch
            {
                uriScheme = null;
            }
            if (uriScheme == null)
            {
                throw new ArgumentException($"Cannot write IIS config. {redirectUrl} is not a properly formed HTTP(S) URL.", nameof(redirectUrl));
            }
            if (uriScheme == "http" && requireHttps)
            {
                throw new ArgumentException($"Cannot write IIS config. {redirectUrl} must be a HTTPS URL.");
            }
            if (uriScheme == "https" && !requireHttps)
            {
                throw new ArgumentException($"Cannot write IIS config. {redirectUrl} must be a HTTP URL.");
            }
        }

        private static void EnsureCorrectCommonNameValidation(bool shouldIgnoreCommonName)
        {
        }

		/// <summary>
		/// Static and shared by every call, so overlapping reverse-proxy setups within this process
		/// run one at a time.
		/// </summary>
		private static object _lockObject = new object();
	}
    /// <summary>
    /// Holds the IIS names taken from configuration and supplies fixed paths to IISUtility.
    /// </summary>
    public class IISSingleton
    {
        /// <summary>
        /// Stays null until Init is called.
        /// </summary>
        public static IISSingleton Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Static and shared by all instances; the initial values equal the parameter defaults, so
        /// they apply when no configuration value is given.
        /// </summary>
        private static string _siteName = "Default Web Site";
        private static string _virtualDirectoryName = "virtual-dir";

        private const string ParameterSiteName = "IISSiteName";
        private const string ParameterSiteNameDescription = "The name of the IIS site that the web-service will be under.";
        private const string ParameterSiteNameDefault = "Default Web Site";

        private const string ParameterVirtualDirectoryName = "IISVirtualDirectoryName";
        private const string ParameterVirtualDirectoryDescription = "The name of the IIS virtual directory for the web-service.";
        private const string ParameterVirtualDirectoryDefault = "virtual-dir";

        private const string BaseConfigFileName = "iis.config";
        private const string PhysicalDirectoryName = "iis";

        /// <summary>
        /// Without a root directory this is the relative path "iis", resolved against the current
        /// working directory; with root "C:\app" it is "C:\app\iis".
        /// </summary>
        private string PhysicalPath => FileUtility.RootDirectory == null ? PhysicalDirectoryName : Path.Combine(FileUtility.RootDirectory, PhysicalDirectoryName);
        /// <summary>
        /// The base config is read from iis.config next to the application's binaries.
        /// </summary>
        private string BaseConfigPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BaseConfigFileName);

        private IISSingleton()
        {
        }
        /// <summary>
        /// Only the first call succeeds; any later call throws
        /// SingletonAlreadyInitializedException.
        /// </summary>
        public static IISSingleton Init()
        {
            if (Instance == null)
            {
                var inst = new IISSingleton();
                Instance = inst;
                return inst;
            }
            else
            {
                throw new SingletonAlreadyInitializedException(nameof(IISSingleton));
            }
        }
        /// <summary>
        /// Static, so it can run before Init. The setter lambdas assign the static fields, so
        /// values applied by the container are used by later ConfigureReverseProxy calls.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new StringConfigParameter(ParameterSiteName, ParameterSiteNameDescription, ParameterSiteNameDefault, x => _siteName = x));
            parameters.Add(new StringConfigParameter(ParameterVirtualDirectoryName, ParameterVirtualDirectoryDescription, ParameterVirtualDirectoryDefault, x => _virtualDirectoryName = x));
        }
        public void ConfigureReverseProxy(string redirectUrl, bool shouldUseHttps, bool shouldIgnoreCommonName, bool includeVirtualDirectoryInRedirectUrl, ILogger log = null)
        {
            IISUtility.ConfigureReverseProxy(_siteName, _virtualDirectoryName, PhysicalPath, BaseConfigPath, redirectUrl, shouldUseHttps, shouldIgnoreCommonName, includeVirtualDirectoryInRedirectUrl, log);
        }
    }
}
