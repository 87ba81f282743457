namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines a collection of utility methods for working with HTTP headers.
    /// </summary>
    internal interface IHttpHeaderUtility
    {
        /// <summary>
        /// Gets the name of the MachineName header.
        /// </summary>
        string HeaderNameMachineName { get; }

        /// <summary>
        /// Gets the name of the MachineMacAddress header.
        /// </summary>
        string HeaderNameMachineMacAddress { get; }
        
        /// <summary>
        /// Creates the encrypted machine-mac-address header based on the specified machine token.
        /// </summary>
        /// <param name="machineToken">The machine token from which to create the encrypted machine-mac-address header.</param>
        /// <param name="machineMacAddressOverride">
        /// The optional machine address to use when generating the machine-mac-address header. If null, WhatIsMyIpAddress.Proxied.MacAddress will be used.
        /// </param>
        /// <returns>The name and (encrypted) machine-mac-address header value.</returns>
        KeyValuePair<string, string> CreateMachineMacAddressHeader(string machineToken, string machineMacAddressOverride);

        /// <summary>
        /// Creates the encrypted machine-name header based on the system settings.
        /// </summary>
        /// <param name="machineHostNameOverride">The optional machine hostname to use when generating the machine-name header. If null, Environment.MachineName will be used.</param>
        /// <returns>The name and (encrypted) Base64 machine-name header value.</returns>
        KeyValuePair<string, string> CreateMachineNameHeader(string machineHostNameOverride);
    }
}
