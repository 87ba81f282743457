using System;
using System.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Directory listing helpers of the file-driven jobs (feeders, bulk uploads).
    /// </summary>
    public static class DirectoryUtility
    {
        /// <summary>
        /// Files of directory matching pattern, sorted by name (ordinal); empty when the directory does not exist.
        /// </summary>
        public static string[] GetSortedFiles(string directory, string pattern)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return Array.Empty<string>();
            }
            string[] files = Directory.GetFiles(directory, string.IsNullOrEmpty(pattern) ? "*" : pattern);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        /// <summary>
        /// Deletes directory (with its contents when recursive), first clearing read-only attributes; false (and logged) on failure.
        /// </summary>
        public static bool ForceDeleteDirectory(string directory, bool recursive, ILogger log)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return true;
                }
                foreach (string file in Directory.GetFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(directory, recursive);
                return true;
            }
            catch (Exception ex)
            {
                log?.Exception(ex, "Directory " + directory + " could not be deleted.");
                return false;
            }
        }
    }
}
