/*
 * Extends BaseTest with an authentication scheme and a set of FTP flag bits, the same flag type
 * that FtpTest uses. The explicit members of the authentication and FTP flag mutable feature
 * interfaces forward to these two properties.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using System.Net;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class SmtpTest : BaseTest, ISmtpTest, ISmtpTestMutable, IAuthenticationMethodTypeIdFeature, IFtpTestBitFlagsFeature, IAuthenticationMethodTypeIdFeatureMutable, IFtpTestBitFlagsFeatureMutable
    {
        /// <summary>size=0x4
        ///  type=AuthenticationMethodTypeId|int
        ///  offset=0x24</summary>
        public AuthenticationSchemes AuthenticationMethodTypeId { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x28</summary>
        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        #region Explicit Interface Methods

        /// <summary>
        /// AuthenticationSchemes is the System.Net flags enum, so several schemes can be combined
        /// into one value. It defaults to None.
        /// </summary>
        AuthenticationSchemes IAuthenticationMethodTypeIdFeatureMutable.AuthenticationMethodTypeId
        {
            get { return AuthenticationMethodTypeId; }
            set { AuthenticationMethodTypeId = value; }
        }

        /// <summary>
        /// Any flag value is stored unchanged, with no masking of bits.
        /// </summary>
        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get { return FtpTestBitFlags; }
            set { FtpTestBitFlags = value; }
        }

        #endregion
    }
}
