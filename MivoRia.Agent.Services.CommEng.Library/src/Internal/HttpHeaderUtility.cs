namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System.Collections.Generic;
    using Web = MivoRia.Common.Core.Web;

    /// <summary>
    /// Builds the identity headers every Core request carries through the project's own
    /// MivoRia.Common.Core.Web.HttpHeaderUtility: CPM holds the MAC address (machine id) and, once the
    /// node is activated, its activation token, CPID the machine name, each with its encrypted stamp.
    /// These are the request headers the HTTPS forwarder passes on (HttpsForwarderPolicy "CPM,CPID").
    /// </summary>
    internal class HttpHeaderUtility : IHttpHeaderUtility
    {
        public string HeaderNameMachineName => Web.HttpHeaderUtility.HeaderKeyIdentifierMachineName;

        public string HeaderNameMachineMacAddress => Web.HttpHeaderUtility.HeaderKeyIdentifierMACAddress;

        public KeyValuePair<string, string> CreateMachineMacAddressHeader(string machineToken, string machineMacAddressOverride)
            => Header(HeaderNameMachineMacAddress, machineMacAddressOverride == null
                ? Web.HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(machineToken)
                : Web.HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(machineMacAddressOverride, machineToken));

        public KeyValuePair<string, string> CreateMachineNameHeader(string machineHostNameOverride)
            => Header(HeaderNameMachineName, Web.HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(
                machineNameOverride: string.IsNullOrWhiteSpace(machineHostNameOverride) ? null : machineHostNameOverride));

        /// <summary>The value of a "name: value" header line; the utility gives an empty line without an identifier.</summary>
        private static KeyValuePair<string, string> Header(string name, string nameAndValue)
            => new(name, nameAndValue.Length == 0 ? string.Empty : Web.HttpHeaderUtility.GetHeaderValue(nameAndValue));
    }
}
