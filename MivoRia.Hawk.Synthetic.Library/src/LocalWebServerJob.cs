/*
 * Serves files from a "local-webserver" folder under the application directory through the monitor
 * query interface, returning raw bytes. Init creates the single instance and registers it with
 * MonitorQuerySingleton. GetMonitorResultsBinary reads the "file" parameter, confines the resolved
 * path to that folder, and caches bytes only for files whose extension maps to a known content
 * type. Other files are treated as UTF-8 templates whose %%KEY%% placeholders are filled from the
 * remaining parameters. Without a "file" parameter it returns an HTML page showing the cache size,
 * and one static lock guards the instance check and every cache access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class LocalWebServerJob : IMonitorQueryBinary
    {
        /// <summary>
        /// Shared by Init for the singleton check and by every read and write of
        /// _dictionaryFileCache, since requests may arrive concurrently.
        /// </summary>
        private static object _lockObject = new object();

        private const string MonitorParameterFile = "file";

        private static LocalWebServerJob _instance;

        private string _rootDirectory;

        /// <summary>
        /// Keyed by the raw "file" parameter rather than the resolved path, so "a.js" and "./a.js"
        /// become separate entries; entries are only added, never removed.
        /// </summary>
        private Dictionary<string, byte[]> _dictionaryFileCache = new Dictionary<string, byte[]>();

        private TimeIntervalMetricJob _timeIntervalMetricJob;

        private const string TimeIntervalKeyData = "local-webserver-data";

        public string MonitorName
        {
            get { return "local-webserver"; }
        }

        public string MonitorDescription
        {
            get
            {
                return "This is used for downloading files from the local '" + _rootDirectory +
                       "' directory in order to turn the SN-service into a local webserver.<br/>The parameter 'file' must be used for this to work.";
            }
        }

        /// <summary>
        /// FullName makes the root absolute, which the containment check in GetMonitorResultsBinary
        /// relies on when comparing it with Path.GetFullPath results.
        /// </summary>
        private LocalWebServerJob()
        {
            // the program's own folder when the configured application directory does not exist (null)
            _rootDirectory = new DirectoryInfo(CommonConfiguration.ApplicationDirectory ?? AppContext.BaseDirectory).FullName;

            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
        }

        /// <summary>
        /// A second call throws instead of returning the existing instance, so registration with
        /// MonitorQuerySingleton happens exactly once, inside the lock.
        /// </summary>
        public static LocalWebServerJob Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LocalWebServerJob();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new InvalidOperationException("The 'LocalWebServerJob' has already been instantiated.");
                }

                return _instance;
            }
        }

        private static string GetContentTypeFromFileExtension(string file)
        {
            string contentType = null;

            // Requiring the dot past index 0 means a name like ".js" or one with no dot yields
            // null; the match is case-insensitive, so "app.JS" gives application/javascript.
            int indexOfDot = file.LastIndexOf('.');
            if (0 < indexOfDot)
            {
                string fileExtension = file.Substring(indexOfDot + 1);

                if (string.Equals(fileExtension, "swf", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "application/x-shockwave-flash";
                }
                else if (string.Equals(fileExtension, "js", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "application/javascript";
                }
                else if (string.Equals(fileExtension, "pac", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "application/x-ns-proxy-autoconfig";
                }
            }

            return contentType;
        }

        /// <summary>
        /// Always throws; this monitor answers only through GetMonitorResultsBinary.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            throw new InvalidOperationException("The method 'LocalWebServerJob.GetMonitorResults' should never be called.");
        }

        public byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            string file = null;
            byte[] content = null;
            string contentType = null;

            if ((parameters != null) && parameters.TryGetValue(MonitorParameterFile, out file))
            {
                // Removes the entry from the caller's dictionary, so whatever remains is treated
                // below as placeholder substitutions.
                parameters.Remove(MonitorParameterFile);

                lock (_lockObject)
                {
                    _dictionaryFileCache.TryGetValue(file, out content);
                }

                if (content == null)
                {
                    // For example, a root of C:\App gives C:\App\local-webserver, and the
                    // requested name is resolved beneath it.
                    string webRootDirectory = Path.GetFullPath(FileUtility.ConcatenatePaths(_rootDirectory, new string[] { MonitorName }));
                    string filePath = Path.GetFullPath(FileUtility.ConcatenateDirectoryAndFile(webRootDirectory, file));

                    // Appending the separator before comparing rejects both escapes like "..\x"
                    // and sibling folders such as "local-webserver2", which share the bare prefix;
                    // a name resolving to the web root itself fails too.
                    if (!filePath.StartsWith(webRootDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        LoggerSingleton.Log?.From().Warn("Attempt to download file outside of " + MonitorName + " root: " + file);
                        return null;
                    }

                    if (!File.Exists(filePath))
                    {
                        LoggerSingleton.Log?.From().Warn("Attempt to download file that does not exist in " + MonitorName + " root: " + file);
                        return null;
                    }

                    try
                    {
                        content = File.ReadAllBytes(filePath);

                        contentType = GetContentTypeFromFileExtension(file);
                        // Only files with a recognized content type are cached; all others are
                        // read from disk on every request, so edits to templates show up
                        // immediately.
                        if (contentType != null)
                        {
                            lock (_lockObject)
                            {
                                _dictionaryFileCache[file] = content;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        LoggerSingleton.Log?.From().Warn(exception, "Attempt to download file threw exception in " + MonitorName + " root: " + file);
                        return null;
                    }
                }
                else
                {
                    // On a cache hit the type is recomputed from the name; it is non-null because
                    // only typed files are cached.
                    contentType = GetContentTypeFromFileExtension(file);
                }

                // Templating applies only to untyped files and only when parameters besides "file"
                // remain; cached typed files are returned unchanged.
                if ((contentType == null) && (0 < parameters.Count))
                {
                    string stringContent = Encoding.UTF8.GetString(content);

                    // Replace every occurrence of each key with the associated value
                    foreach (var keyValuePair in parameters)
                    {
                        // Keys are upper-cased, so a parameter "name" fills the placeholder
                        // "%%NAME%%", and a lower-case "%%name%%" in the file is left untouched.
                        string keyUpper = keyValuePair.Key.ToUpperInvariant();
                        string value = keyValuePair.Value;

                        if (keyUpper == "STREAMER")
                        {
                            // Restores stripped base64 padding: a value of length 10 has remainder
                            // 2, giving pad length 2 and "=="; a length of 12 gives (4 - 0) % 4 =
                            // 0, so nothing is added.
                            int remainLength = value.Length % 4;
                            int padLength = (4 - remainLength) % 4;

                            string padString = new string('=', padLength);
                            byte[] base64Bytes = Convert.FromBase64String(value + padString);
                            value = Encoding.UTF8.GetString(base64Bytes);
                        }

                        string replaceKey = string.Format(System.Globalization.CultureInfo.InvariantCulture, "%%{0}%%", keyUpper);

                        // The substituted value is HTML-encoded, so characters like < and & appear
                        // as entities in the output.
                        stringContent = stringContent.Replace(replaceKey, System.Net.WebUtility.HtmlEncode(value));
                    }

                    content = Encoding.UTF8.GetBytes(stringContent);
                }

                if (contentType != null)
                {
                    responseContext?.SetHeader("Content-Type", contentType);
                }

                // Records the size of every successful response under the "local-webserver-data"
                // metric key.
                if ((content != null) && (_timeIntervalMetricJob != null))
                {
                    _timeIntervalMetricJob.AddMetric(TimeIntervalKeyData, DateTime.UtcNow, 0, true, content.Length, false, null, null, null);
                }

                return content;
            }

            // No "file" parameter: build a status page instead of serving content.
            HtmlWriter html = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
            html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));

            lock (_lockObject)
            {
                html.TableKeyValueRecord("Count-Cache", _dictionaryFileCache.Count);
            }

            html.TableEnd();
            html.BodyEndHtmlEnd();

            return Encoding.UTF8.GetBytes(html.ToString());
        }
    }
}
