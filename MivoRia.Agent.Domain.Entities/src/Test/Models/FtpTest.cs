/*
 * Holds FTP test settings on BaseTest: an upload size as a Bytes value and an AvailableFtpTestFlag
 * value, each exposed once and forwarded by explicit mutable members.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class FtpTest : BaseTest, IFtpTest, IFtpTestMutable
    {
        public Bytes UploadFileSize { get; set; }

        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #region Implementation of IFtpTestMutable

        Bytes IFtpTestMutable.UploadFileSize
        {
            get => UploadFileSize;
            set => UploadFileSize = value;
        }

        /// <summary>
        /// Written through the flag feature interface rather than through IFtpTestMutable itself.
        /// </summary>
        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }
        #endregion

    }
}
