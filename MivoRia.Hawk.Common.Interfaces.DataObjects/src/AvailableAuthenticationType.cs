namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents a list of authentication methods.
    /// </summary>
    public enum AvailableAuthenticationType : int
    {
        /// <summary>
        /// Represents a username/password type of toke validation step.
        /// </summary>
        UsernamePassword = 0,

        /// <summary>
        /// Represents a token based type of token validation step.
        /// </summary>
        Token,
        // members the BackEndDataObjects code (022/084) uses
        Basic = 2,
        Header = 3,
        HttpDigest = 4,
        Normal = 5,
        Protocol = 6
    }
}
