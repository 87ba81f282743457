/*
 * FTP test options, numbered one after another rather than as separate bits, so members cannot be
 * OR-combined.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableFtpTestFlag
    {
        None = 0,
        Anonymous = 1,
        UsePassive = 2,
        GetFileSize = 3,
        DownloadFile = 4,
        UploadFile = 5,
        DeleteFile = 6
    }
}
