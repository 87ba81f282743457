/*
 * Holds the FTP operation switches as literal "cp-ftp." keys. Each value equals the matching
 * FtpTestOptions key; for example, DeleteFile and FtpDelete are both "cp-ftp.delete".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class FtpTestFlags
    {
        #region Constants

        internal const string Prefix = "test.ftp.flags.";
        
        #endregion

        #region Fields

        public const string DeleteFile = "cp-ftp.delete";
        public const string GetFileSize = "cp-ftp.file-size";
        public const string DownloadFile = "cp-ftp.download";
        public const string PassiveConnection = "cp-ftp.passive";
        public const string UploadFile = "cp-ftp.upload";

        #endregion
    }
}
