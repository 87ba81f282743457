/*
 * Holds a second error-key table for AvailableFtpErrorCode and a context-key constant. Its keys
 * use hyphens where the other FTP table uses dots, for example "delete-time-out" here against
 * "delete.timeout" there. The two tables also disagree on some shared keys.
 * "common.results.error.connect-timeout" maps to ConnectionFailure here and to ConnectionTimeOut
 * in FtpCtmMapperConstants. "could-not-create-file" and "storage-allocation-exceeded" map to
 * Unknown here.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper
{
    /// <summary>
    /// Internal, so only this assembly can read these members.
    /// </summary>
    internal static class FtpMapperConstants
    {
        /// <summary>
        /// Lookups are exact, case-sensitive string matches. Most time-out keys map to
        /// per-operation codes: DownloadTimeOut, UploadTimeOut and FileSizeTimeOut. The delete
        /// time-out maps to the shared ConnectionTimeOut instead. The field is typed IDictionary,
        /// so code in this assembly can add or change entries through it. Any such change is seen
        /// by every later reader in the process.
        /// </summary>
        public static readonly IDictionary<string, AvailableFtpErrorCode> FtpErrorCodeDict = new Dictionary<string, AvailableFtpErrorCode>
        {
            ["common.results.error.connect-timeout"] = AvailableFtpErrorCode.ConnectionFailure,
            ["common.results.error.missing-host-name-or-address"] =
                AvailableFtpErrorCode.DNSResolutionFailure,
            ["common.results.error.host-name-too-long"] = AvailableFtpErrorCode.DNSResolutionFailure,
            ["common.results.error.invalid-host-name"] = AvailableFtpErrorCode.DNSResolutionFailure,
            ["common.results.error.invalid-url"] = AvailableFtpErrorCode.InvalidUrl,
            ["common.results.error.other.invalid-url"] = AvailableFtpErrorCode.InvalidUrl,
            ["common.results.error.dns-resolution-failure"] = AvailableFtpErrorCode.DNSResolutionFailure,
            ["common.results.error.unknown-internal-failure"] = AvailableFtpErrorCode.Unknown,
            ["common.results.error.unknown-connect-failure"] = AvailableFtpErrorCode.ConnectionFailure,
            ["common.results.error.other-socket-failure"] = AvailableFtpErrorCode.ConnectionFailure,
            ["common.results.error.other.too-much-time"] = AvailableFtpErrorCode.ConnectionFailure,
            ["common.results.error.secure-authentication-failure"] =
                AvailableFtpErrorCode.ConnectionFailure,

            ["cp-ftp.results.error.command-failure-incorrect-arguments"] = AvailableFtpErrorCode.InvalidArguments,
            ["cp-ftp.results.error.command-failure-authentication"] = AvailableFtpErrorCode.AuthenticationFailure,
            ["cp-ftp.results.error.command-failure-authentication-tls"] =
                AvailableFtpErrorCode.AuthenticationFailure,
            ["cp-ftp.results.error.connection-failure"] = AvailableFtpErrorCode.ConnectionFailure,
            ["cp-ftp.results.error.connection-time-out"] = AvailableFtpErrorCode.ConnectionFailure,
            ["cp-ftp.results.error.delete-connection-failure"] = AvailableFtpErrorCode.DeleteConnectionFailure,
            ["cp-ftp.results.error.delete-failure"] = AvailableFtpErrorCode.DeleteFailure,
            ["cp-ftp.results.error.delete-file-not-allowed"] = AvailableFtpErrorCode.DeleteFileNotAllowed,
            ["cp-ftp.results.error.delete-file-unavailable"] = AvailableFtpErrorCode.DeleteFileNotFound,
            ["cp-ftp.results.error.delete-time-out"] = AvailableFtpErrorCode.ConnectionTimeOut,
            ["cp-ftp.results.error.access-denied-or-file-unavailable"] = AvailableFtpErrorCode.DownloadFileUnavailable,
            ["cp-ftp.results.error.download-connection-failure"] = AvailableFtpErrorCode.DownloadConnectionFailure,
            ["cp-ftp.results.error.download-failure"] = AvailableFtpErrorCode.DownloadFailure,
            ["cp-ftp.results.error.download-file-path-not-found"] = AvailableFtpErrorCode.DownloadFileNotFound,
            ["cp-ftp.results.error.download-file-size-too-large"] = AvailableFtpErrorCode.DownloadSizeTooBig,
            ["cp-ftp.results.error.download-time-out"] = AvailableFtpErrorCode.DownloadTimeOut,
            ["cp-ftp.results.error.could-not-create-file"] = AvailableFtpErrorCode.Unknown,
            ["cp-ftp.results.error.file-size-connection-failure"] =
                AvailableFtpErrorCode.FileSizeConnectionFailure,
            ["cp-ftp.results.error.file-size-failure"] = AvailableFtpErrorCode.FileSizeFailure,
            ["cp-ftp.results.error.file-size-file-path-not-found"] = AvailableFtpErrorCode.FileSizeFileNotFound,
            ["cp-ftp.results.error.file-size-file-unavailable"] = AvailableFtpErrorCode.FileSizeFileUnavailable,
            ["cp-ftp.results.error.files-size-time-out"] = AvailableFtpErrorCode.FileSizeTimeOut,
            ["cp-ftp.results.error.unknown-failure"] = AvailableFtpErrorCode.Unknown,
            ["cp-ftp.results.error.storage-allocation-exceeded"] = AvailableFtpErrorCode.Unknown,
            ["cp-ftp.results.error.upload-access-denied-or-file-unavailable"] =
                AvailableFtpErrorCode.UploadAccessDeniedOrFileUnavailable,
            ["cp-ftp.results.error.upload-connection-failure"] = AvailableFtpErrorCode.UploadConnectionFailure,
            ["cp-ftp.results.error.upload-failure"] = AvailableFtpErrorCode.UploadFailure,
            ["cp-ftp.results.error.upload-filename-not-allowed"] = AvailableFtpErrorCode.UploadFilenameNotAllowed,
            ["cp-ftp.results.error.upload-file-path-not-found"] = AvailableFtpErrorCode.UploadFileNotFound,
            ["cp-ftp.results.error.upload-time-out"] = AvailableFtpErrorCode.UploadTimeOut
        };
        /// <summary>
        /// The value equals the constant's own name. Because it is a const, its value is compiled
        /// into each caller, and those callers must be rebuilt if it changes.
        /// </summary>
        public const string TimingProviderContextKey = "TimingProviderContextKey";
    }
}
