namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System.Collections.Generic;

    /// <summary>
    /// Builds the identity headers every Core request carries: CPM holds the machine name, CPID the
    /// machine id and, once the node is activated, its activation token ("id:token"). These are the
    /// request headers the HTTPS forwarder passes on (HttpsForwarderPolicy "CPM,CPID").
    /// </summary>
    internal class HttpHeaderUtility : IHttpHeaderUtility
    {
        public string HeaderNameMachineName => "CPM";

        public string HeaderNameMachineMacAddress => "CPID";

        public KeyValuePair<string, string> CreateMachineMacAddressHeader(string machineToken, string machineMacAddressOverride)
        {
            var value = string.IsNullOrEmpty(machineToken)
                ? machineMacAddressOverride ?? string.Empty
                : $"{machineMacAddressOverride}:{machineToken}";
            return new KeyValuePair<string, string>(HeaderNameMachineMacAddress, value);
        }

        public KeyValuePair<string, string> CreateMachineNameHeader(string machineHostNameOverride)
            => new(HeaderNameMachineName, string.IsNullOrWhiteSpace(machineHostNameOverride) ? Environment.MachineName : machineHostNameOverride);
    }
}
