/*
 * Computes the MD5 checksum of a file, reading it through the injected IFileSystem, and returns it
 * as lowercase hex with no separators.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers
{
    using System;
    using System.IO.Abstractions;
    using System.Security.Cryptography;
    using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

    internal class SecurityHelper : ISecurityHelper
    {
        private const string Hyphen = "-";

        private readonly IFileSystem _fileSystem;

        public SecurityHelper(IFileSystem fileSystem)
        {
            this._fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        public string CalculateMd5Checksum(string filename)
        {
            GeneralValidationHelper.VerifyArgument(filename, nameof(filename), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            using (var c = MD5.Create())
            {
                // The whole file is read into memory. BitConverter gives "AB-CD-…"; dropping the
                // hyphens and lowering the case gives "abcd…", 32 characters for the 16-byte
                // digest.
                return BitConverter
                    .ToString(c.ComputeHash(this._fileSystem.File.ReadAllBytes(filename)))
                    .Replace(Hyphen, string.Empty)
                    .ToLowerInvariant();
            }
        }
    }
}
