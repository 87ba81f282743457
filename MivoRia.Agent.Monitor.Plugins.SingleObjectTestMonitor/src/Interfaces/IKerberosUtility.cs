/*
 * Contract for the Kerberos helper: build a client configuration text, set where that text is
 * written, obtain a service ticket, and remove tickets.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface IKerberosUtility
    {
        string CreateConfigurationFileString(string realm, string kdcServer);
        void InitPolicyInfo(string configFilePath);
        bool GenerateTicket(string configurationFile, string principal, string password, string testDomain);
        void DestroyTicket(string principal, string cacheFilePath);
    }
}
