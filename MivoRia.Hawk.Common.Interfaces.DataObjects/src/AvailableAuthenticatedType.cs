namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents the types of credentials needed for logging in.
    /// </summary>
    public enum AvailableAuthenticatedType : int
    {
        /// <summary>
        /// Username/Password Authentication.
        /// </summary>
        Mivoria = 0,

        /// <summary>
        /// Identity Provider Authentication.
        /// </summary> 
        IdentityProvider = 1,
    }
}
