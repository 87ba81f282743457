/*
 * Holds IMAP test settings on BaseTest: an authentication scheme and the same AvailableFtpTestFlag
 * type the FTP test uses, each settable through its own feature interface.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System.Net;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class ImapTest : BaseTest, IImapTest, IImapTestMutable
    {
        /// <summary>
        /// System.Net.AuthenticationSchemes is a flags enum, so values such as Basic | Ntlm can be
        /// combined here.
        /// </summary>
        public AuthenticationSchemes AuthenticationMethodTypeId { get; set; }

        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #region Implementation of IImapTestMutable

        AuthenticationSchemes IAuthenticationMethodTypeIdFeatureMutable.AuthenticationMethodTypeId
        {
            get => AuthenticationMethodTypeId;
            set => AuthenticationMethodTypeId = value;
        }

        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }
        #endregion

    }
}
