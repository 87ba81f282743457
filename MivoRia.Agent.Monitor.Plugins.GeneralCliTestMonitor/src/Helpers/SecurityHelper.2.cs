/*
 * Computes a lowercase hexadecimal MD5 checksum of a file, reading its bytes through the injected
 * file system abstraction.
 */
using System;
using System.IO.Abstractions;
using System.Security.Cryptography;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers
{
    internal class SecurityHelper : ISecurityHelper
    {
        private const string Hyphen = @"-";
        private readonly IFileSystem _fileSystem;

        public SecurityHelper(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public string CalculateMd5Checksum(string filename)
        {
            // A null, empty or whitespace filename throws before anything is read from disk.
            filename.VerifyArgument(nameof(filename), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(_fileSystem.File.ReadAllBytes(filename));
                // BitConverter gives uppercase pairs joined by hyphens, so bytes 0xAB, 0x01 become
                // "AB-01" and then "ab01"; a full MD5 hash gives 32 characters.
                return BitConverter.ToString(hash).Replace(Hyphen, string.Empty).ToLowerInvariant();
            }
        }
    }
}
