/*
 * Resolves the script file name to a path inside a sandbox directory under the host data
 * directory. When the file is missing there, it can fall back to a directory named by the policy.
 * It then checks the ownership and permissions of both the chosen directory and the file. Every
 * failure surfaces as a ValidationException carrying an error code. VerifyAndGetPath passes back
 * by reference the directory it actually used, so the permission check inspects the directory the
 * file was taken from.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.IO;
using System.IO.Abstractions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class ScriptFileInfo : IScriptFileInfo
    {
        public const string SandboxDirectoryName = "sandbox";

        private readonly IFilePermissions _filePermissions;
        private readonly IFileSystem _fileSystem;
        private readonly ILog _log;
        /// <summary>
        /// Computed once at construction from the host configuration's data directory.
        /// </summary>
        private readonly string _sandboxPrimaryDirPath;


        public ScriptFileInfo(IFileSystem fileSystem, ICustomFilePermissionsFactory filePermissionsFactory, ITestMonitorHostContext context)
        {
            _fileSystem = fileSystem;
            // The platform-specific checker is chosen once per instance by the factory.
            _filePermissions = filePermissionsFactory.Create();
            _sandboxPrimaryDirPath = _fileSystem.Path.Combine(context.Configuration.DataDirectory, SandboxDirectoryName);
            _log = context.Logger.GetLogger(GetType());
        }


        public string ValidateAndReturnFilePath(string fileName, ICustomMonitorTestSessionPolicy policy)
        {
            // A local copy, so a fallback in one call never changes the primary directory used by
            // later calls.
            string sandboxDirPath = _sandboxPrimaryDirPath;

            string filePath = VerifyAndGetPath(fileName, policy, ref sandboxDirPath);
            VerifyPermissions(sandboxDirPath, filePath);

            return filePath;
        }


        /// <summary>
        /// Always throws, so code after a call to it never runs on that path.
        /// </summary>
        private void ThrowValidationException(string message)
        {
            throw new ValidationException(message);
        }


        private string VerifyAndGetPath(string fileName, ICustomMonitorTestSessionPolicy policy, ref string sandboxDirPath)
        {
            string filePath = null;
            try
            {
                string sandboxDirPathFallback = policy.SandboxDirectoryFallbackPath;
                
                // Checked here as well, so a path is never built from a blank name.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    ThrowValidationException("cp-shell.results.error.empty-file-name");
                }

                filePath = _fileSystem.Path.Combine(sandboxDirPath, fileName);
                // Falls back only when the file is missing from the primary directory and a
                // fallback is set. Otherwise the primary path is returned even if the file is
                // absent, and the permission check reports it. Example: with data directory D,
                // name a.sh and fallback F, when D/sandbox/a.sh is absent the result is F/a.sh,
                // with F as the directory.
                if (!_fileSystem.File.Exists(filePath) &&
                    !string.IsNullOrWhiteSpace(sandboxDirPathFallback)
                )
                {
                    // An existing primary directory must still pass its permission check before
                    // the fallback is used, so a bad primary directory stops the test.
                    if (_fileSystem.Directory.Exists(sandboxDirPath))
                    {
                        VerifySandboxDirPermissions(sandboxDirPath);
                    }

                    _log.Debug($"{nameof(ScriptFileInfo)}.{nameof(ValidateAndReturnFilePath)} - [{policy.TestId}] " +
                        $"Script file ({filePath}) not found, hence falling back to legacy path ({sandboxDirPathFallback})");

                    sandboxDirPath = sandboxDirPathFallback; // Legacy path was used
                    filePath = _fileSystem.Path.Combine(sandboxDirPathFallback, fileName);
                }
            }
            catch (ArgumentNullException)
            {
                ThrowValidationException("cp-shell.results.error.invalid-file-path");
            }
            catch (ArgumentException)
            {
                ThrowValidationException("cp-shell.results.error.invalid-chars-in-file-path");
            }

            return filePath;
        }


        private void VerifyPermissions(string sandboxDirPath, string filePath)
        {
            try
            {
                // The directory is checked before the file, so a directory error is reported even
                // when the file is also wrong.
                VerifySandboxDirPermissions(sandboxDirPath);
                VerifySriptFilePermissions(filePath);
            }
            catch (ArgumentException)
            {
                ThrowValidationException("cp-shell.results.error.invalid-file-name");
            }
            catch (PathTooLongException)
            {
                ThrowValidationException("cp-shell.results.error.file-path-too-long");
            }
            catch (NotSupportedException)
            {
                ThrowValidationException("cp-shell.results.error.invalid-file-path");
            }
            catch (FileNotFoundException)
            {
                ThrowValidationException("cp-shell.results.error.file-not-found-in-directory");
            }
            catch (DirectoryNotFoundException)
            {
                ThrowValidationException("cp-shell.results.error.directory-not-found");
            }
            catch (System.IO.IOException)
            {
                ThrowValidationException("cp-shell.results.error.file-is-in-use");
            }
            catch (UnauthorizedAccessException)
            {
                ThrowValidationException("cp-shell.results.error.file-permissions-incorrect");
            }
        }


        private void VerifySandboxDirPermissions(string sandboxDirPath)
        {
            PermissionError sandboxDirError = _filePermissions.CheckFilePermissions(sandboxDirPath);

            // An invalid owner gets its own code; any other non-None result maps to the
            // permissions code.
            if (sandboxDirError != PermissionError.None)
            {
                if (sandboxDirError == PermissionError.InvalidOwner)
                {
                    ThrowValidationException("cp-shell.results.error.directory-owner-incorrect");
                }
                else
                {
                    ThrowValidationException("cp-shell.results.error.directory-permissions-incorrect");
                }
            }
        }


        private void VerifySriptFilePermissions(string filePath)
        {
            PermissionError scriptError = _filePermissions.CheckFilePermissions(filePath);

            // Same mapping as the directory check, but with file-specific codes.
            if (scriptError != PermissionError.None)
            {
                if (scriptError == PermissionError.InvalidOwner)
                {
                    ThrowValidationException("cp-shell.results.error.file-owner-incorrect");
                }
                else
                {
                    ThrowValidationException("cp-shell.results.error.file-permissions-incorrect");
                }
            }
        }
    }
}
