/*
 * Holds what a synthetic agent sends when requesting a license: the license string, MAC address,
 * machine name and a version byte. The read-only and mutable interfaces forward to the same public
 * properties.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;


namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    [EntityComponentFor(typeof(ISyntheticAgentLicenseRequestData))]
    internal class SyntheticAgentLicenseRequestData : ISyntheticAgentLicenseRequestData, ISyntheticAgentLicenseRequestDataMutable
    {
        /// <summary>
        /// Sets nothing, so License, MACAddress and MachineName stay null until set through the
        /// mutable interface or the public properties.
        /// </summary>
        public SyntheticAgentLicenseRequestData()
        {
        }

        public string License { get; set; }
        string ISyntheticAgentLicenseRequestData.License => License;
        string ISyntheticAgentLicenseRequestDataMutable.License { get => License; set => License = value; }

        /// <summary>
        /// Stored as given; no format check is made on the address.
        /// </summary>
        public string MACAddress { get; set; }
        string ISyntheticAgentLicenseRequestData.MACAddress => MACAddress;
        string ISyntheticAgentLicenseRequestDataMutable.MACAddress { get => MACAddress; set => MACAddress = value; }

        public string MachineName { get; set; }
        string ISyntheticAgentLicenseRequestData.MachineName => MachineName;
        string ISyntheticAgentLicenseRequestDataMutable.MachineName { get => MachineName; set => MachineName = value; }

        public byte Version { get; set; }
        byte ISyntheticAgentLicenseRequestData.Version => Version;
        byte ISyntheticAgentLicenseRequestDataMutable.Version { get => Version; set => Version = value; }
    }
}
