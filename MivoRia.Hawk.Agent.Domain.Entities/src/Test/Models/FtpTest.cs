/*
 * Extends BaseTest with an upload file size, held as a Bytes value, and a set of FTP flag bits.
 * The explicit IFtpTestMutable and IFtpTestBitFlagsFeatureMutable members forward to these two
 * properties.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class FtpTest : BaseTest, IFtpTest, IFtpTestBitFlagsFeature, IFtpTestMutable, IFtpTestBitFlagsFeatureMutable
    {

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x28
        /// </summary>
        #region Public Properties
        public Bytes UploadFileSize { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x24
        /// </summary>
        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        Bytes IFtpTestMutable.UploadFileSize
        {
            get { return UploadFileSize; }
            set { UploadFileSize = value; }
        }

        /// <summary>
        /// SmtpTest implements the same IFtpTestBitFlagsFeatureMutable member, so code holding that
        /// interface can set these flags on either test.
        /// </summary>
        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get { return FtpTestBitFlags; }
            set { FtpTestBitFlags = value; }
        }

        #endregion Explicit Interface Properties
    }
}
