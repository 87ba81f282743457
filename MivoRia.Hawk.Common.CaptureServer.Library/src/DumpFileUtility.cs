using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    public class DumpFileUtility
    {
        #region Public CGI properties
        /// <summary>The CGI arg for the download-content-type parameter.</summary>
        public const string CgiParameterDumpDownloadContentType = "cnt";

        /// <summary>The CGI arg for the download day.</summary>
        public const string CgiParameterDumpDownloadDay = "d";

        /// <summary>The CGI arg for the download/file parameter.</summary>
        public const string CgiParameterDumpDownloadFile = "file";

        /// <summary>The CGI arg for the download/search-pattern parameter.</summary>
        public const string CgiParameterDumpDownloadSearchPattern = "search";

        /// <summary>The CGI arg for the upload/append parameter.</summary>
        public const string CgiParameterDumpUploadAppend = "append";

        /// <summary>The CGI arg for the upload/compressed parameter.</summary>
        public const string CgiParameterDumpUploadCompressed = "z";

        /// <summary>The CGI arg for the upload/file parameter.</summary>
        public const string CgiParameterDumpUploadFile = "file";

        /// <summary>The CGI arg for the upload/log-request-headers parameter.</summary>
        public const string CgiParameterDumpUploadLogRequestHeaders = "headers";

        /// <summary>The CGI arg for the upload/log-timestamp parameter.</summary>
        public const string CgiParameterDumpUploadLogTimestamp = "timestamp";
        #endregion

        #region Public config parameters
        private const string ParameterMaxDumpDownloadFilesBySearchPattern = "CaptureServerDumpMaxDownloadFilesBySearchPattern";
        private const string ParameterMaxDumpDownloadFilesBySearchPatternDescription = "Specifies the maximum allowed files to receive via a dump-file search.";
        private const string ParameterMaxPostSize = "CaptureServerDumpMaxPostSize";
        private const string ParameterMaxPostSizeDescription = "Specifies the maximum allowed POST data size.  If the post size is exceeded, then this will limit the upload to this amount of bytes.";
        private const string ParameterMinAgeToCleanupSec = "CaptureServerDumpMinAgeToCleanupSec";
        private const string ParameterMinAgeToCleanupSecDescription = "Specifies the min age of a given storage directory before it can be automatically deleted.";


        private static readonly ConfigParameterIntegerLimits ParameterMaxDumpDownloadFilesBySearchPatternLimits = new ConfigParameterIntegerLimits(1000, 1000, 10000);
        /// <summary>
        /// The default is 50,000,000 bytes, bounded by 10,000 and 100,000,000.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxPostSizeLimits = new ConfigParameterIntegerLimits(50000000, 10000, 100000000);
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeToCleanupSecLimits = new ConfigParameterIntegerLimits(604800, 3600, 31536000);

        /// <summary>
        /// 604800 seconds is 7 days; the bounds span 3600 seconds (1 hour) to 31536000 seconds (365
        /// days).
        /// </summary>
        private static int _minAgeToCleanupSec = ParameterMinAgeToCleanupSecLimits.DefaultInt;

        /// <summary>Gets the #-of-max file "download by search pattern" files.</summary>
        public static int MaxDumpDonwloadFilesBySearchPattern { get; private set; } = ParameterMaxDumpDownloadFilesBySearchPatternLimits.DefaultInt;

        /// <summary>Gets the max post size allowed for the dump upload(s).</summary>
        public static long MaxPostSize { get; private set; } = ParameterMaxPostSizeLimits.DefaultInt;

        /// <summary>Gets the min seconds since creation before a dump-file can be deleted.</summary>
        public static int MinAgeToCleanupSec { get; private set; } = ParameterMinAgeToCleanupSecLimits.DefaultInt;
        #endregion

        #region Private properties/fields
        /// <summary>Gets the root directory for 'dump' files, on the capture-server.</summary>
        /// <remarks>This is only used to make sub-directories within the root directory for later retrieval of sub-sets of dump-files.</remarks>
        public static string DumpDirectory { get { return _dumpDirectory; } set { _dumpDirectory = value; } }

        private static string _dumpDirectory;
        
        /// <summary>
        /// Removes backslash, slash, '?', '*', '&amp;', CR and LF, so an uploaded name cannot add
        /// path segments or wildcards. Example: "a/b?.log" becomes "ab.log". Dots are not removed.
        /// </summary>
        private static readonly Regex RegexIllegalCharacters = new Regex(@"[\\\/\?\*\&\r\n]", RegexOptions.Compiled);
        /// <summary>
        /// A sub-directory name must be exactly eight digits and nothing else.
        /// </summary>
        private static readonly Regex _subDirectoryPattern = new Regex(@"^\d{8}$");

        private const string FilePrefixEndpoint = "endpoint_";
        private const string FilePrefixNode = "node_";
        #endregion
        #region Public function

        /// <summary>Adds required parameters for configuration management.</summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {            
            parameters.Add(new IntConfigParameter(ParameterMaxDumpDownloadFilesBySearchPattern, ParameterMaxDumpDownloadFilesBySearchPatternDescription, ParameterMaxDumpDownloadFilesBySearchPatternLimits, x => MaxDumpDonwloadFilesBySearchPattern = x));
            parameters.Add(new IntConfigParameter(ParameterMaxPostSize, ParameterMaxPostSizeDescription, ParameterMaxPostSizeLimits, x => MaxPostSize = x));
            parameters.Add(new IntConfigParameter(ParameterMinAgeToCleanupSec, ParameterMinAgeToCleanupSecDescription, ParameterMinAgeToCleanupSecLimits, x => MinAgeToCleanupSec = x));
        }

        /// <summary>Static initializer.</summary>
        public static void Init()
        {
            // This must run before any path builder; until then _dumpDirectory is null.
            _dumpDirectory = FileUtility.ConcatenatePaths(FileUtility.RootDirectory, "dumpfiles");
        }

        /// <summary>Validates if this is a valid sub-directory.</summary>
        public static bool IsValidSubDirectory(string directory)
        {
            char sep = Path.DirectorySeparatorChar;
            // A path containing a separator is accepted only if its parent is the dump root,
            // compared case-insensitively. A bare name only has to match the eight-digit pattern.
            if (directory.Contains(sep))
            {
                // get parent-directory path from '_dumpDirectory'...
                var sDumpDir = _dumpDirectory.TrimEnd(sep);

                // get the incoming directory 'name'...
                var sDir = new DirectoryInfo(directory).Name;

                // compute directory's 'parent-directory'...
                var sParentDir = Path.GetDirectoryName(directory.TrimEnd(sep));  // ignore any EOS path-sep in input, then compute directory name.

                return (0 == String.Compare(sParentDir, sDumpDir, StringComparison.InvariantCultureIgnoreCase)) &&
                       _subDirectoryPattern.IsMatch(sDir);
            }
            return _subDirectoryPattern.IsMatch(directory);
        }

        /// <summary>Gets the upload file-path-name for the given endpoint.</summary>
        public static string GetEndpointAgentUploadFilePathName(DateTime utcNow, int divisionId, long deviceId, string deviceName, string uploadFileName, bool isEncrypted)
        {
            // Uploads are grouped into one sub-directory per UTC day under the dump root.
            string directoryPath = FileUtility.ConcatenatePaths(_dumpDirectory, DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.UtcDate));
            return FileUtility.ConcatenateDirectoryAndFile(directoryPath, GetEndpointAgentUploadFileName(divisionId, deviceId, deviceName, uploadFileName, isEncrypted));
        }
        /// <summary>Gets the upload file-name for the given endpoint.</summary>
        public static string GetEndpointAgentUploadFileName(int divisionId, long deviceId, string deviceName, string uploadFileName, bool isEncrypted)
        {
            // Example: division 5, device 12, name "pc", file "x.log", encrypted gives
            // "endpoint_5_12_pc_x.log.enc".
            string newUploadFileName = string.Format("{0}{1}_{2}_{3}_{4}{5}", FilePrefixEndpoint, divisionId, deviceId, deviceName, uploadFileName, isEncrypted ? ".enc" : "");
            return DropIllegalCharacters(newUploadFileName);
        }

        /// <summary>Gets the upload file-path-name for the given node.</summary>
        public static string GetNodeAgentUploadFilePathName(DateTime utcNow, int nodeId, string uploadFileName, bool isEncrypted)
        {
            string directoryPath = FileUtility.ConcatenatePaths(_dumpDirectory, DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.UtcDate));
            return FileUtility.ConcatenateDirectoryAndFile(directoryPath, GetNodeAgentUploadFileName(nodeId, uploadFileName, isEncrypted));
        }
        /// <summary>Gets the upload file-name for the given node.</summary>
        public static string GetNodeAgentUploadFileName(int nodeId, string uploadFileName, bool isEncrypted)
        {
            // Example: node 3, file "x.log", not encrypted gives "node_3_x.log".
            string newUploadFileName = string.Format("{0}{1}_{2}{3}", FilePrefixNode, nodeId, uploadFileName, isEncrypted ? ".enc" : "");
            return DropIllegalCharacters(newUploadFileName);
        }

        /// <summary>Drops illegal file characters from the input.</summary>
        private static string DropIllegalCharacters(string fileName)
        {
            // This runs on the whole formatted name, so the device name and the upload name are
            // both stripped, along with the prefix and ids.
            return RegexIllegalCharacters.Replace(fileName, string.Empty);
        }

        public static string FindLogFilePathForUpload(string path, string pattern, DateTime timestamp)
        {
            string fileName = null;
            if (Directory.Exists(path))
                try
                {
                    var di = new DirectoryInfo(path);

                    if (string.IsNullOrEmpty(pattern))
                        pattern = "*";

                    // Only the top directory is searched; an empty pattern falls back to "*" to
                    // match every file.
                    FileInfo[] fInfos = di.GetFiles(pattern, SearchOption.TopDirectoryOnly);

                    int len = (fInfos != null) ? fInfos.Length : 0;
                    // With zero or one matching file, no file is chosen and null is returned.
                    if (1 < len)
                    {
                        var list = new List<FileInfo>(fInfos);
                        if (1 < len)
                        {
                            // The list is sorted by last-write time in UTC, the order that the
                            // BinarySearch of the write times below needs.
                            list.Sort(CompareFileInfoTimestamps);
                        }

                        // search the sorted write times for the requested timestamp...
                        var index = list.ConvertAll(f => f.LastWriteTimeUtc).BinarySearch(timestamp);
                        if (0 <= index && index < (len - 1))
                        {
                            fileName = list[index].FullName;
                        }
                        else if (index < 0 && (~index) < (len - 1))
                        {
                            fileName = list[~index].FullName;
                        }
                        else
                        {
                            fileName = list[len - 2].FullName;
                        }
                    }
                }
                catch (Exception) { }

            return fileName;
        }
        private static int CompareFileInfoTimestamps(FileInfo file1, FileInfo file2)
        {
            return file1.LastWriteTimeUtc.CompareTo(file2.LastWriteTimeUtc);
        }
        #endregion

        private class FileInfoComparator : IComparer<FileInfo>
        {
            /// <summary>
            /// This wraps CompareFileInfoTimestamps so the same ordering can be passed where an
            /// IComparer is needed.
            /// </summary>
            public int Compare(FileInfo file1, FileInfo file2)
            {
                return CompareFileInfoTimestamps(file1, file2);
            }
        }
    }
}
