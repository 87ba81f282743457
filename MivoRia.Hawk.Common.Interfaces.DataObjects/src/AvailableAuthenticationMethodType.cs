namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents a list of available authentication methods.
    /// </summary>
    public enum AvailableAuthenticationMethodType : int
    {
        /// <summary>
        /// Represents no authentication.
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents basic authentication.
        /// </summary>
        Basic,

        /// <summary>
        /// Represents digest authentication.
        /// </summary>
        Digest,

        /// <summary>
        /// Represents NTLM authentication.
        /// </summary>
        Ntlm,


        /// <summary>
        /// Represents the authentication string without any encryption.
        /// </summary>
        Plain,

        /// <summary>
        /// Represents the authentication in plain format, called for windows clients.
        /// </summary>
        Login,

        /// <summary>
        /// Represents the challenge - response mechanism. Used mostly for mail servers.
        /// </summary>
        Cram_MD5,

        /// <summary>
        /// Represents the authentication that allows for use of other mechanisms.
        /// </summary>
        Negotiate,
        // members the BackEndDataObjects code (022/084) uses
        Form = 8,
        // names used by the Hawk synthetic library (009)
        CramMd5 = Cram_MD5, Kerberos = Negotiate, LoginPlain = Login, NTLM = Ntlm
    }
}
