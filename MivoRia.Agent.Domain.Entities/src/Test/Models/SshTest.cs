/*
 * Holds only an AvailableFtpTestFlag value on top of BaseTest, written through the flag feature
 * interface's explicit member.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class SshTest : BaseTest, ISshTest, ISshTestMutable
    {
        /// <summary>
        /// Reads as the enum's zero value until set.
        /// </summary>
        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #region Implementation of ISshTestMutable

        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }
        #endregion
    }
}
