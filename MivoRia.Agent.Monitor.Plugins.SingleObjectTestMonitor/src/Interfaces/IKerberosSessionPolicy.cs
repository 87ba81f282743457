using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Settings for one Kerberos sign-in; all members are settable, so a factory can fill them in
    /// for each request URI.
    /// </summary>
    public interface IKerberosSessionPolicy
    {
        /// <summary>
        /// If perform authentication flag is on then true, otherwise false.
        /// </summary>
        bool DoKerberosAuthentication { get; set; }

        /// <summary>
        /// gets the kerberos cache file path
        /// </summary>
        string CacheFilePath { get; set; }

        /// <summary>
        /// gets the kerberos configuration file path
        /// </summary>
        string ConfigFilePath { get; set; }

        /// <summary>
        /// gets the KDC (Key distribution Center. server that holds user tickets) IP address or hostname
        /// </summary>
        string KDC { get; set; }

        /// <summary>
        /// gets the User principal name
        /// </summary>
        string Principal { get; set; }

        /// <summary>
        /// gets the password
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// gets the test domain name
        /// </summary>
        string TestDomain { get; set; }
    }
}
