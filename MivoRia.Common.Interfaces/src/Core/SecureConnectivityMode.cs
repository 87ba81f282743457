namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// NonSecure is 0, so the default is the non-secure mode.
    /// </summary>
    public enum SecureConnectivityMode
    {
        NonSecure = 0,
        Secure = 1,
        Both = 2,
        SecureWithFallback = 3, // secure first, non-secure when that fails
        HttpOnly = NonSecure // the name the schedule-server jobs (084) use
    }
}
