/*
 * Lists, as full literal strings, the FTP option, error and metric keys under the "cp-ftp." root.
 * The error keys here flatten the operation into the suffix with hyphens
 * ("cp-ftp.results.error.download-time-out"). FtpTestErrors instead nests the operation as a
 * dotted segment ("cp-ftp.results.error.download.timeout"). For many of the same failures, a value
 * written with one class will therefore not equal the other class's key.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class FtpTestOptions
    {
        #region Constants

        internal const string Prefix = "test.ftp.";
        
        #endregion

        #region Fields
        
        /// <summary>
        /// Same text as CommonTestOptions.SendDataBytes, "common.test.send-data-bytes", so both
        /// names yield one identical key.
        /// </summary>
        public const string UploadFileSize = "common.test.send-data-bytes";

        public const string FtpDelete = "cp-ftp.delete";
        public const string FtpDownload = "cp-ftp.download";
        public const string FtpFileSize = "cp-ftp.file-size";
        /// <summary>
        /// The only option in this group with a further dotted segment:
        /// "cp-ftp.network.connection-time-out".
        /// </summary>
        public const string FtpNetworkConnectionTimeout = "cp-ftp.network.connection-time-out";
        public const string FtpPassive = "cp-ftp.passive";
        public const string FtpUpload = "cp-ftp.upload";


        /// <summary>
        /// Each error key below is written as one complete literal, so each line shows exactly the
        /// string that is stored or compared.
        /// </summary>
        public const string FtpErrorAccessDeniedOrFileUnavailable = "cp-ftp.results.error.access-denied-or-file-unavailable";
        public const string FtpErrorCommandFailureIncorrectArguments = "cp-ftp.results.error.command-failure-incorrect-arguments";
        public const string FtpErrorCommandFailureAuth = "cp-ftp.results.error.command-failure-authentication";
        /// <summary>
        /// Differs from FtpErrorCommandFailureAuth only by the "-tls" ending. FtpTestErrors has no
        /// key with that ending.
        /// </summary>
        public const string FtpErrorCommandFailureAuthTls = "cp-ftp.results.error.command-failure-authentication-tls";
        public const string FtpErrorConnectionFailure = "cp-ftp.results.error.connection-failure";
        /// <summary>
        /// Connection failure and timeout keys with no operation name exist only in this class.
        /// FtpTestErrors splits connection failures across its delete., download., file-size. and
        /// upload. branches.
        /// </summary>
        public const string FtpErrorConnectionTimeout = "cp-ftp.results.error.connection-time-out";
        public const string FtpErrorDeleteConnectionFailure = "cp-ftp.results.error.delete-connection-failure";
        public const string FtpErrorDeleteFailure = "cp-ftp.results.error.delete-failure";
        public const string FtpErrorDeleteFileNotAllowed = "cp-ftp.results.error.delete-file-not-allowed";
        public const string FtpErrorDeleteFileUnavailable = "cp-ftp.results.error.delete-file-unavailable";
        public const string FtpErrorDeleteTimeout = "cp-ftp.results.error.delete-time-out";
        public const string FtpErrorDownloadConnectionFailure = "cp-ftp.results.error.download-connection-failure";
        public const string FtpErrorDownloadFailure = "cp-ftp.results.error.download-failure";
        public const string FtpErrorDownloadFilePathNotFound = "cp-ftp.results.error.download-file-path-not-found";
        public const string FtpErrorDownloadFileSizeTooLarge = "cp-ftp.results.error.download-file-size-too-large";
        public const string FtpErrorDownloadTimeout = "cp-ftp.results.error.download-time-out";
        public const string FtpErrorCouldNotCreateFile = "cp-ftp.results.error.could-not-create-file";
        public const string FtpErrorFileSizeConnectionFailure = "cp-ftp.results.error.file-size-connection-failure";
        public const string FtpErrorFileSizeFailure = "cp-ftp.results.error.file-size-failure";
        public const string FtpErrorFileSizeFilePathNotFound = "cp-ftp.results.error.file-size-file-path-not-found";
        public const string FtpErrorFileSizeFileUnavailable = "cp-ftp.results.error.file-size-file-unavailable";
        public const string FtpErrorFileSizeTimeout = "cp-ftp.results.error.files-size-time-out";
        /// <summary>
        /// Sits directly under the error root, like FtpErrorCouldNotCreateFile and
        /// FtpErrorStorageAllocationExceeded.
        /// </summary>
        public const string FtpErrorOtherUnknownFailure = "cp-ftp.results.error.unknown-failure";
        public const string FtpErrorStorageAllocationExceeded = "cp-ftp.results.error.storage-allocation-exceeded";
        public const string FtpErrorUploadAccessDeniedOrFileUnavailable = "cp-ftp.results.error.upload-access-denied-or-file-unavailable";
        public const string FtpErrorUploadConnectionFailure = "cp-ftp.results.error.upload-connection-failure";
        public const string FtpErrorUploadFailure = "cp-ftp.results.error.upload-failure";
        public const string FtpErrorUploadFilenameNotAllowed = "cp-ftp.results.error.upload-filename-not-allowed";
        public const string FtpErrorUploadFilePathNotFound = "cp-ftp.results.error.upload-file-path-not-found";
        public const string FtpErrorUploadTimeout = "cp-ftp.results.error.upload-time-out";

        /// <summary>
        /// The timeframe keys nest the operation under "cp-ftp.results.metrics.timeframe.". The
        /// size, get-file-size and transaction-data keys sit directly under
        /// "cp-ftp.results.metrics.".
        /// </summary>
        public const string FtpResultsConnectionTimeframe = "cp-ftp.results.metrics.timeframe.connection";
        public const string FtpResultsDeleteTimeframe = "cp-ftp.results.metrics.timeframe.delete";
        public const string FtpResultsDownloadSize = "cp-ftp.results.metrics.download-size";
        public const string FtpResultsDownloadTimeframe = "cp-ftp.results.metrics.timeframe.download";
        /// <summary>
        /// A flat metric key, distinct from FtpResultsFileSizeTimeframe, which lies under the
        /// timeframe. segment.
        /// </summary>
        public const string FtpResultsGetFileSize = "cp-ftp.results.metrics.get-file-size";
        public const string FtpResultsFileSizeTimeframe = "cp-ftp.results.metrics.timeframe.files-size";
        public const string FtpResultsUploadSize = "cp-ftp.results.metrics.upload-size";
        public const string FtpResultsUploadTimeframe = "cp-ftp.results.metrics.timeframe.upload";
        public const string FtpResultsTransactionData = "cp-ftp.results.metrics.transaction-data";

        #endregion
    }
}
