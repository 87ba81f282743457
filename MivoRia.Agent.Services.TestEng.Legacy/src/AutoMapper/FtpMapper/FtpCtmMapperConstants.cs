/*
 * Holds the lookup table that turns FTP and common error-key strings into AvailableFtpErrorCode
 * values. FtpErrorValueResolver reads an error key from a step's results and looks it up here. A
 * key found here gives its mapped code. A non-blank key that is not listed gives Unknown. Keys use
 * dots between segments, for example "cp-ftp.results.error.delete.timeout".
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.FtpMapper
{
    /// <summary>
    /// Has only a static member, so it is used as a holder for the table.
    /// </summary>
    public class FtpCtmMapperConstants
    {
        /// <summary>
        /// Lookups use the default string comparer, so they are ordinal and case-sensitive: a key
        /// must match exactly. The index-initializer syntax lets a repeated key silently overwrite
        /// the earlier entry instead of throwing. Several keys share a code. Every timeout key here
        /// maps to ConnectionTimeOut. "secure-authentication-failure" maps to ConnectionFailure.
        /// Both "could-not-create-file" and "upload.filename-not-allowed" map to
        /// UploadFilenameNotAllowed. Both "delete.file-path-not-found" and
        /// "delete.file-unavailable" map to DeleteFileNotFound. The field's type is
        /// IReadOnlyDictionary, so callers get no add or remove members through it.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableFtpErrorCode> FtpErrorsTable =
            new Dictionary<string, AvailableFtpErrorCode>
            {
                #region Common Error Codes

                ["common.results.error.connect-timeout"] = AvailableFtpErrorCode.ConnectionTimeOut,
                ["common.results.error.dns-resolution-failure"] = AvailableFtpErrorCode.DNSResolutionFailure,
                ["common.results.error.unknown-connect-failure"] = AvailableFtpErrorCode.ConnectionFailure,
                ["common.results.error.other.invalid-url"] = AvailableFtpErrorCode.InvalidUrl,
                ["common.results.error.other.too-much-time"] = AvailableFtpErrorCode.ConnectionTimeOut,
                ["common.results.error.secure-authentication-failure"] = AvailableFtpErrorCode.ConnectionFailure,

                #endregion Common Error Codes
                
                ["cp-ftp.results.error.delete.file-path-not-found"] = AvailableFtpErrorCode.DeleteFileNotFound,
                ["cp-ftp.results.error.delete.timeout"] = AvailableFtpErrorCode.ConnectionTimeOut,

                ["cp-ftp.results.error.download.timeout"] = AvailableFtpErrorCode.ConnectionTimeOut,

                ["cp-ftp.results.error.file-size.timeout"] = AvailableFtpErrorCode.ConnectionTimeOut,

                ["cp-ftp.results.error.upload.timeout"] = AvailableFtpErrorCode.ConnectionTimeOut,

                ["cp-ftp.results.error.access-denied-or-file-unavailable"] =
                    AvailableFtpErrorCode.DownloadFileUnavailable,

                ["cp-ftp.results.error.command-failure.authentication"] =
                    AvailableFtpErrorCode.AuthenticationFailure,

                ["cp-ftp.results.error.command-failure.incorrect-arguments"] = AvailableFtpErrorCode.InvalidArguments,

                ["cp-ftp.results.error.could-not-create-file"] = AvailableFtpErrorCode.UploadFilenameNotAllowed,

                ["cp-ftp.results.error.delete.connection-failure"] =
                    AvailableFtpErrorCode.DeleteConnectionFailure,

                ["cp-ftp.results.error.delete.failure"] = AvailableFtpErrorCode.DeleteFailure,


                ["cp-ftp.results.error.delete.file-not-allowed"] = AvailableFtpErrorCode.DeleteFileNotAllowed,

                ["cp-ftp.results.error.delete.file-unavailable"] = AvailableFtpErrorCode.DeleteFileNotFound,

                ["cp-ftp.results.error.download.connection-failure"] =
                    AvailableFtpErrorCode.DownloadConnectionFailure,

                ["cp-ftp.results.error.download.failure"] = AvailableFtpErrorCode.DownloadFailure,

                ["cp-ftp.results.error.download.file-path-not-found"] =
                    AvailableFtpErrorCode.DownloadFileNotFound,

                ["cp-ftp.results.error.download.file-size-too-large"] =
                    AvailableFtpErrorCode.DownloadSizeTooBig,

                ["cp-ftp.results.error.file-size.connection-failure"] =
                    AvailableFtpErrorCode.FileSizeConnectionFailure,

                ["cp-ftp.results.error.file-size.failure"] = AvailableFtpErrorCode.FileSizeFailure,

                ["cp-ftp.results.error.file-size.file-path-not-found"] =
                    AvailableFtpErrorCode.FileSizeFileNotFound,

                ["cp-ftp.results.error.file-size.file-unavailable"] =
                    AvailableFtpErrorCode.FileSizeFileUnavailable,

                ["cp-ftp.results.error.storage-allocation-exceeded"] =
                    AvailableFtpErrorCode.UploadStorageQuota,

                ["cp-ftp.results.error.upload.access-denied-or-file-unavailable"] =
                    AvailableFtpErrorCode.UploadFileUnavailable,

                ["cp-ftp.results.error.upload.connection-failure"] =
                    AvailableFtpErrorCode.UploadConnectionFailure,

                ["cp-ftp.results.error.upload.failure"] = AvailableFtpErrorCode.UploadFailure,

                ["cp-ftp.results.error.upload.filename-not-allowed"] =
                    AvailableFtpErrorCode.UploadFilenameNotAllowed,

                ["cp-ftp.results.error.upload.file-path-not-found"] =
                    AvailableFtpErrorCode.UploadFileNotFound
            };
    }
}
