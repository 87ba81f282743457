namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// If you add more, point to http://www.iana.org/assignments/sasl-mechanisms/sasl-mechanisms.xhtml for the STANDARD NAME.
    /// </summary>
    public enum AvailableAuthenticationMethodType
    {
        /// <summary>
        /// Zero is None, so an unset value means no authentication. Member names use underscores
        /// where a standard name has a hyphen, as in Cram_MD5.
        /// </summary>
        None = 0,
        Basic = 1,
        Digest = 2,
        Ntlm = 3,
        Plain = 4,
        Login = 5,
        Cram_MD5 = 6,
        Negotiate = 7
    }
}
