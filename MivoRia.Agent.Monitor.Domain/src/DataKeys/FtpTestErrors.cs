/*
 * Builds FTP error keys as a tree. The private root "cp-ftp.results.error." branches into
 * command-failure., delete., download., file-size. and upload. sub-prefixes, and each public key
 * appends a final suffix to one of them. The operation can be read from the second-to-last dotted
 * segment: ErrorDownloadTimeout is "cp-ftp.results.error.download.timeout". A few keys, such as
 * ErrorCouldNotCreateFile, sit directly under the root, where that segment is "error".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class FtpTestErrors
    {
        #region Constants

        /// <summary>
        /// All sub-prefixes below derive from this one, so changing it moves every key in the
        /// class.
        /// </summary>
        private const string ErrorPrefix = "cp-ftp.results.error.";
        private const string ErrorCommandFailurePrefix = ErrorPrefix + "command-failure.";
        private const string ErrorDeletePrefix = ErrorPrefix + "delete.";
        private const string ErrorDownloadPrefix = ErrorPrefix + "download.";
        private const string ErrorFileSizePrefix = ErrorPrefix + "file-size.";
        private const string ErrorUploadPrefix = ErrorPrefix + "upload.";

        #endregion

        #region Fields

        public const string ErrorAccessDeniedOrFileUnavailable = ErrorPrefix + "access-denied-or-file-unavailable";
        /// <summary>
        /// Gives "cp-ftp.results.error.command-failure.incorrect-arguments". FtpTestOptions has a
        /// similarly named key that uses a hyphen instead of the dot
        /// ("command-failure-incorrect-arguments"), so the two strings are not equal.
        /// </summary>
        public const string ErrorCommandFailureIncorrectArguments = ErrorCommandFailurePrefix + "incorrect-arguments";
        public const string ErrorCommandFailureAuth = ErrorCommandFailurePrefix + "authentication";
        public const string ErrorDeleteConnectionFailure = ErrorDeletePrefix + "connection-failure";
        public const string ErrorDeleteFailure = ErrorDeletePrefix + "failure";
        public const string ErrorDeleteFileNotAllowed = ErrorDeletePrefix + "file-not-allowed";
        public const string ErrorDeleteFilePathNotFound = ErrorDeletePrefix + "file-path-not-found";
        public const string ErrorDeleteFileUnavailable = ErrorDeletePrefix + "file-unavailable";
        public const string ErrorDeleteTimeout = ErrorDeletePrefix + "timeout";
        public const string ErrorDownloadConnectionFailure = ErrorDownloadPrefix + "connection-failure";
        public const string ErrorDownloadFailure = ErrorDownloadPrefix + "failure";
        public const string ErrorDownloadFilePathNotFound = ErrorDownloadPrefix + "file-path-not-found";
        public const string ErrorDownloadFileSizeTooLarge = ErrorDownloadPrefix + "file-size-too-large";
        public const string ErrorDownloadTimeout = ErrorDownloadPrefix + "timeout";
        public const string ErrorCouldNotCreateFile = ErrorPrefix + "could-not-create-file";
        public const string ErrorFileSizeConnectionFailure = ErrorFileSizePrefix + "connection-failure";
        /// <summary>
        /// The member says RetrievalFailure, but the suffix is just "failure", giving
        /// "cp-ftp.results.error.file-size.failure".
        /// </summary>
        public const string ErrorFileSizeRetrievalFailure = ErrorFileSizePrefix + "failure";
        public const string ErrorFileSizeFilePathNotFound = ErrorFileSizePrefix + "file-path-not-found";
        public const string ErrorFileSizeFileUnavailable = ErrorFileSizePrefix + "file-unavailable";
        public const string ErrorFileSizeTimeout = ErrorFileSizePrefix + "timeout";
        /// <summary>
        /// A root-level key, "cp-ftp.results.error.storage-allocation-exceeded". It has the same
        /// text as FtpTestOptions.FtpErrorStorageAllocationExceeded.
        /// </summary>
        public const string ErrorStorageAllocationExceeded = ErrorPrefix + "storage-allocation-exceeded";
        /// <summary>
        /// Upload has its own access-denied key,
        /// "cp-ftp.results.error.upload.access-denied-or-file-unavailable", separate from the
        /// root-level ErrorAccessDeniedOrFileUnavailable.
        /// </summary>
        public const string ErrorUploadAccessDeniedOrFileUnavailable = ErrorUploadPrefix + "access-denied-or-file-unavailable";
        public const string ErrorUploadConnectionFailure = ErrorUploadPrefix + "connection-failure";
        public const string ErrorUploadFailure = ErrorUploadPrefix + "failure";
        public const string ErrorUploadFilenameNotAllowed = ErrorUploadPrefix + "filename-not-allowed";
        public const string ErrorUploadFilePathNotFound = ErrorUploadPrefix + "file-path-not-found";
        public const string ErrorUploadTimeout = ErrorUploadPrefix + "timeout";

        #endregion
    }
}
