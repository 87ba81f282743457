using System;
using System.IO;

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
    }
}
