using MivoRia.Common.Interfaces.Core;
using Mono.Unix;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using static Mono.Unix.Native.NativeConvert;

namespace MivoRia.Hawk.Synthetic.Library.Utility
{
    extern alias CommonCore;

    /// <summary>
    /// Checks Unix permissions and owner of a path through Mono.Posix and reports the outcome as a
    /// tuple.
    /// </summary>
    public static class AgentFileUtility
    {
        private const string AdministratorsGroupSid = "S-1-5-32-544";
        private const string LocalSystemSid = "S-1-5-18";

        public enum ErrorCode
        {
            DirectoryNotFoundException,
            FileNotFoundException,
            GenericException,
            None,
            ScriptOwnerIncorrect,
            ScriptPermissionsIncorrect
        }

        /// <summary>
        /// Permissions come back as the enum's ToString text, so the expected string must match
        /// that exact form.
        /// </summary>
        public static (string permissions, string owner) GetFileSystemState(string path, bool isDir = false)
        {
            // basic permission test for Linux only
            UnixFileSystemInfo obj;
            if (isDir) obj = new UnixDirectoryInfo(path);
            else obj = new UnixFileInfo(path);

            // Reading these properties throws if the path is missing or the owner cannot be
            // resolved; callers catch this.
            return (obj.FileAccessPermissions.ToString(), obj.OwnerUser.UserName);
        }

        /// <returns>
        /// (
        ///     bool,       success of task
        ///     Exception,  exception of failure, else null
        ///     ErrorCode,  machine readable enum again which type of error occurred and why, else None
        ///     bool        isDir
        /// )
        /// </returns>
        public static (bool, Exception, ErrorCode, bool) CheckFileSystemState(string path, string permissions, string owner = null)
        {
            // directory detection still needed
            // no need to check if path exists since fetching permissions below tests if path exixsts
            bool isDir = false;
            try
            {
                // File.GetAttributes works for both files and directories and throws for a missing
                // path, so this also serves as the existence check.
                FileAttributes attributes = File.GetAttributes(path);
                if (attributes.HasFlag(FileAttributes.Directory))
                {
                    isDir = true;
                }
            }
            catch (FileNotFoundException fnfex)
            {
                return (false, fnfex, ErrorCode.FileNotFoundException, isDir);
            }
            catch (DirectoryNotFoundException dnfex)
            {
                return (false, dnfex, ErrorCode.DirectoryNotFoundException, isDir);
            }
            catch (Exception ex)
            {
                return (false, ex, ErrorCode.GenericException, isDir);
            }

            // isDir picks the Mono type used to read the entry.
            return CheckFileSystemStateLinux(path, isDir, permissions, owner);
        }

        /// <returns>
        /// (
        ///     bool,       success of task
        ///     Exception,  exception of failure, else null
        ///     ErrorCode,  machine readable enum again which type of error occurred and why, else None
        ///     bool        isDir
        /// )
        /// </returns>
        public static (bool, Exception, ErrorCode, bool) CheckFileSystemStateLinux(string path, bool isDir, string permissions, string owner = null)
        {
            try
            {
                var fileSystemState = GetFileSystemState(path, isDir);

                // compare the actual permissions and owner to the expected passed in; cast "Set<enum>" to string for comparison to the passed in arguments which are strings
                if (permissions != null && fileSystemState.permissions != permissions)
                {
                    // Permissions are checked first, so when both are wrong only the permissions
                    // error is reported.
                    return (false, null, ErrorCode.ScriptPermissionsIncorrect, isDir);
                }
                else if (owner != null && fileSystemState.owner != owner)
                {
                    return (false, null, ErrorCode.ScriptOwnerIncorrect, isDir);
                }
            }
            catch (Exception ex)
            {
                return (false, ex, ErrorCode.GenericException, isDir);
            }

            return (true, null, ErrorCode.None, isDir);
        }

        /// <summary>
        /// Log the appropriate error message based on the ErrorCode
        /// and return it too for machine readablity
        /// </summary>
        /// <example>
        /// long form
        /// 
        /// (bool success, Exception exception, ErrorCode errorCode, bool isDir) = CheckFileSystemState(path, permissions, owner);
        /// if (!success)
        /// {
        ///     LogError(log, exception, errorCode, isDir, path, permissions, owner);
        /// }
        /// 
        /// or just simply
        /// 
        /// CheckFileSystemStateWithLogging(log, path, permissions, owner);
        /// </example>
        public static ErrorCode CheckFileSystemStateWithLogging(ILogger log, string path, string permissions, string owner = null,
                                                            [CallerFilePath] string callerFile = null,
                                                            [CallerMemberName] string callerName = null,
                                                            [CallerLineNumber] int callerLineNumber = 0)
        {
            (bool success, Exception exception, ErrorCode errorCode, bool isDir) = CheckFileSystemState(path, permissions, owner);
            // Logs only on failure, but the error code is returned in every case, None on success.
            if (!success)
            {
                LogError(log, exception, errorCode, isDir, path, permissions, owner, callerFile, callerName, callerLineNumber);
            }
            return errorCode;
        }

        private static void LogError(ILogger log, Exception ex, ErrorCode errorCode, bool isDir, string file, string permissions, string owner,
                                        [CallerFilePath] string callerFile = null,
                                        [CallerMemberName] string callerName = null,
                                        [CallerLineNumber] int callerLineNumber = 0)
        {
            // Caller details are passed through, so the warning shows the original caller's
            // location and not this utility's.
            ILoggerWithCallerInfo log_ = log?.From(callerFile, callerName, callerLineNumber);

            switch (errorCode)
            {
                case ErrorCode.DirectoryNotFoundException:
                    log_?.Warn($"Check if {file} directory exists.");
                    break;
                case ErrorCode.FileNotFoundException:
                    log_?.Warn($"Check if {file} file exists.");
                    break;
                case ErrorCode.ScriptOwnerIncorrect:
                    log_?.Warn($"{(isDir ? "Folder" : "Filename")} {file} has incorrect owner. Should be {owner}.");
                    break;
                case ErrorCode.ScriptPermissionsIncorrect:
                    log_?.Warn($"{(isDir ? "Folder" : "Filename")} {file} has incorrect permissions. Should be {permissions}.");
                    break;
                // GenericException goes here and is the only case that logs the exception itself.
                default:
                    log_?.Warn(ex, $"Trying to check {file} for existence, correct permissions or correct owner failed.");
                    break;
            }
        }
    }
}
