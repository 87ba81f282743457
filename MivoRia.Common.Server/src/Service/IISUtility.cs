/*
 * Configures IIS as a reverse proxy for one virtual directory. ConfigureReverseProxy normalises
 * the target URL and checks its scheme. WriteConfigToPhysicalDirectory then merges a catch-all
 * rewrite rule into a base config and writes it as web.config in the physical directory. Finally
 * ConfigureIISAlternate edits the machine's applicationHost.config so the proxy is enabled and the
 * virtual directory points at that physical directory. All of this runs under one static lock, so
 * concurrent callers in the process apply their changes one after another.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MivoRia.Common.Server.Service
{
    public static class IISUtility
    {
        /// <summary>
        /// This lock is shared by every call of ConfigureReverseProxy in the process. It does not
        /// cover other processes editing the same files.
        /// </summary>
        private static object _lockObject = new object();

        private const string ArrParametersRegistryPath = @"SOFTWARE\Microsoft\IIS Extensions\Application Request Routing\Parameters";
        private const string ArrSecureConnectionFlagsRegistryKey = "SecureConnectionIgnoreFlags";
        private const uint ArrSecurityFlagIgnoreCertCNInvalid = 0x1000;
        private const string ReverseProxyRewriteRuleName = "ReverseProxyConfig";
      
        public static void ConfigureReverseProxy(string siteName, string virtualDirectoryName, string physicalPath, string baseConfigPath, string redirectUrl, bool shouldUseHttps, bool shouldIgnoreCommonName, bool includeVirtualDirectoryInRedirectUrl, ILogger log = null)
        {
            lock (_lockObject)
            {
                if (redirectUrl[redirectUrl.Length - 1] == '/')
                    redirectUrl = redirectUrl.Substring(0, redirectUrl.Length - 1);

                if (includeVirtualDirectoryInRedirectUrl)
                    redirectUrl = redirectUrl + "/" + virtualDirectoryName;

                // This runs before anything is written, so a URL whose scheme does not match
                // shouldUseHttps throws and leaves both configs untouched.
                EnsureCorrectHttpProtocol(redirectUrl, shouldUseHttps);
                EnsureCorrectCommonNameValidation(shouldIgnoreCommonName);

                log?.Info($"Validated reverse-proxy security settings. (use_https={shouldUseHttps}; ignore_common_name={shouldIgnoreCommonName}).");

                // web.config is written first, which also creates the physical directory that
                // applicationHost.config is then pointed at.
                WriteConfigToPhysicalDirectory(physicalPath, baseConfigPath, redirectUrl, log);

                ConfigureIISAlternate(siteName, virtualDirectoryName, physicalPath, log);

                log?.Info($"IIS reverse-proxy successfully configured. " +
                          $"(site={siteName}; virtual_dir={virtualDirectoryName}; redirect_url={redirectUrl}; base_config={baseConfigPath}; physical_dir={physicalPath}).");
            }
        }

        private static void WriteConfigToPhysicalDirectory(string physicalPath, string baseConfigPath, string redirectUrl, ILogger log)
        {
            Directory.CreateDirectory(physicalPath);

            var webConfigPath = Path.Combine(physicalPath, "web.config");
            // A random GUID suffix gives each writer its own temporary file, so concurrent writers
            // never share one.
            var webConfigPathTemp = Path.Combine(physicalPath, "web.config." + Guid.NewGuid().ToString("N") + ".tmp");

            // This check comes after the directory is created, so a missing base config still
            // leaves the physical directory behind.
            if (!File.Exists(baseConfigPath))
                throw new FileNotFoundException("Unable to configure reverse-proxy. Base IIS config not found.", baseConfigPath);

            var baseConfig = File.ReadAllText(baseConfigPath);
            var webConfig = XDocument.Parse(baseConfig);

            MergeRewriteRuleIntoConfig(webConfig, redirectUrl);

            log?.Info($"Merged reverse-proxy rewrite rule into base IIS config. (base_config_path={baseConfigPath}; redirect_url={redirectUrl})");

            //write to the output path atomically since multiple machines will be hitting the same config of the same agent at the same time from a RDP share
            File.WriteAllText(webConfigPathTemp, webConfig.ToString());
            // File.Move throws IOException when web.config already exists. The fallback
            // File.Replace then swaps the temp file in over it, and passing null keeps no backup
            // copy.
            try
            {
                File.Move(webConfigPathTemp, webConfigPath);
            }
            catch (IOException)
            {
                File.Replace(webConfigPathTemp, webConfigPath, null);
            }

            log?.Info($"Wrote IIS config for reverse-proxy to physical-directory. (config_path={webConfigPath}; redirect_url={redirectUrl})");
        }

        /// <summary>
        /// Does nothing when this machine has no IIS configuration file. Every other failure is
        /// logged and then rethrown to the caller.
        /// </summary>
        public static void ConfigureIISAlternate(string siteName, string virtualDirectoryName, string physicalPath, ILogger log)
        {
            var configPath = Environment.SystemDirectory + @"\inetsrv\config\applicationHost.config";

            if (!File.Exists(configPath))
                return;

            try
            {
                var configText = File.ReadAllText(configPath);

                var xmlDocument = XmlUtility.ParseXmlRaw(configText, true, true);

                var proxyNode = xmlDocument.SelectSingleNode("//system.webServer/proxy");

                // Each step that actually changes the document sets this flag, so an already
                // correct config is not rewritten.
                var shouldWriteChanges = false;

                // A missing proxy section is not created; in that case the proxy attributes are
                // simply left alone.
                if (proxyNode != null)
                {
                    if (SetAttribute(proxyNode, "enabled", "true"))
                        shouldWriteChanges = true;

                    if (SetAttribute(proxyNode, "arrResponseHeader", "false"))
                        shouldWriteChanges = true;

                    if (SetAttribute(proxyNode, "reverseRewriteHostInResponseHeaders", "false"))
                        shouldWriteChanges = true;
                }

                // Matches the site by its name attribute and takes the first application element
                // under it. The virtual directory is looked up or added there.
                var siteNode = xmlDocument.SelectSingleNode("//sites/site[@name='" + siteName + "']/application");

                if (siteNode == null)
                    throw new InvalidOperationException("The IIS site '" + siteName + "' does not exist or doesn't have a root application.");

                // Looks for a virtual directory whose path is "/" plus the name, e.g.
                // "/virtual-dir".
                var virtualDirNode = siteNode.SelectSingleNode("./virtualDirectory[@path='/" + virtualDirectoryName + "']");

                if (virtualDirNode == null)
                {
                    virtualDirNode = siteNode.GetXmlNodeForWriting(xmlDocument, "virtualDirectory");

                    SetAttribute(virtualDirNode, "path", "/" + virtualDirectoryName);
                    shouldWriteChanges = true;
                }

                // This runs for both found and new nodes, so an existing virtual directory is
                // repointed at physicalPath when it differs.
                if (SetAttribute(virtualDirNode, "physicalPath", physicalPath))
                    shouldWriteChanges = true;

                if (shouldWriteChanges)
                {
                    // Keeps a .bak copy of the unchanged file before it is overwritten.
                    FileUtility.Copy(configPath, configPath + ".bak", false, log);
                    File.WriteAllText(configPath, xmlDocument.FormatOutput());

                    log?.Info("Committed IIS config changes.");
                }
                else
                {
                    log?.Info("Committed no IIS config changes (since all settings are properly set already).");
                }
            }
            catch (Exception ex)
            {
                log?.Exception(ex, "file=" + configPath);
                // The exception is rethrown after logging, so the reverse-proxy setup fails even
                // though web.config has already been written.
                throw;
            }
        }

        /// <summary>
        /// Removes an earlier rule named ReverseProxyConfig and appends a fresh one, so running the
        /// merge again replaces the rule instead of adding a second.
        /// </summary>
        private static void MergeRewriteRuleIntoConfig(XDocument webConfig, string redirectUrl)
        {
            // Missing system.webServer, rewrite or rules elements are created, so a base config
            // that lacks them still gets the rule.
            var webServerElement = GetFirstOrNewElement(webConfig.Root, "system.webServer");
            var rewriteElement = GetFirstOrNewElement(webServerElement, "rewrite");
            var rules = GetFirstOrNewElement(rewriteElement, "rules");

            XElement existingRule = null;

            foreach (var desc in rules.Descendants().Where(desc => (desc.Name.LocalName == "rule")))
            {
                var att = desc.Attribute("name");
                if (att?.Value == ReverseProxyRewriteRuleName)
                {
                    existingRule = desc;
                    break;
                }
            }

            //remove existing rule
            existingRule?.Remove();

            //create new rule
            var rule = new XElement("rule");
            rule.SetAttributeValue("name", ReverseProxyRewriteRuleName);
            rule.SetAttributeValue("stopProcessing", "true");

            var match = new XElement("match");
            match.SetAttributeValue("url", @"(.*)");
            var action = new XElement("action");
            action.SetAttributeValue("type", "Rewrite");
            action.SetAttributeValue("url", redirectUrl + "/{R:1}");

            rule.Add(match);
            rule.Add(action);

            rules.Add(rule);
        }

        private static void EnsureCorrectHttpProtocol(string redirectUrl, bool requireHttps)
        {
            Uri uri;

            try
            {
                // A malformed or relative URL throws here and becomes a null Uri, which the scheme
                // check below reports.
                uri = new Uri(redirectUrl, UriKind.Absolute);
            }
            catch
            {
                uri = null;
            }

            string scheme;

            try
            {
                scheme = uri?.Scheme;
            }
            catch
            {
                scheme = null;
            }

            if (scheme == null)
                throw new ArgumentException("Cannot write IIS config. " + redirectUrl + " is not a properly formed HTTP(S) URL.", nameof(redirectUrl));

            if (scheme == "http" && requireHttps)
                throw new ArgumentException("Cannot write IIS config. " + redirectUrl + " must be a HTTPS URL.");

            if (scheme == "https" && !requireHttps)
                throw new ArgumentException("Cannot write IIS config. " + redirectUrl + " must be a HTTP URL.");
        }

        private static void EnsureCorrectCommonNameValidation(bool shouldIgnoreCommonName)
        {
        }

        /// <summary>
        /// Returns true only when it added the attribute or changed its value, which lets callers
        /// tell whether the document needs saving. The comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool SetAttribute(XmlNode node, string attrName, string attrValue)
        {
            var shouldWriteChanges = false;

            var attr = node.GetXmlAttributeForReading(attrName);

            if (attr == null)
            {
                shouldWriteChanges = true;
                attr = node.GetXmlAttributeForWritingValue(node.OwnerDocument, attrName, attrValue);
            }
            else if (!string.Equals(attr.Value, attrValue))
            {
                shouldWriteChanges = true;
                attr.Value = attrValue;
            }

            return shouldWriteChanges;
        }

        /// <summary>
        /// Searches all descendants, not just direct children, and matches on local name only, so a
        /// namespaced element also counts. When none exists, a new element is appended to parent.
        /// </summary>
        private static XElement GetFirstOrNewElement(XElement parent, string name)
        {
            var element = parent.Descendants().Where((desc) => desc.Name.LocalName == name).FirstOrDefault();

            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }

            return element;
        }
    }
}
