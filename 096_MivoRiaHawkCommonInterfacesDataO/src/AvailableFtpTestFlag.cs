/*
 * No Flags attribute and consecutive values, so a stored number selects one FTP test option.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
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
