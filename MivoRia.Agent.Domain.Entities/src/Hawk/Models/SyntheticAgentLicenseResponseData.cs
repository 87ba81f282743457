/*
 * Holds a license response for a synthetic agent: a hashed accepted-license byte array, separate
 * license and scheduler status codes of the same enum type, and a version byte. Both interfaces
 * forward to the same public properties.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;


namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    [EntityComponentFor(typeof(ISyntheticAgentLicenseResponseData))]
    internal class SyntheticAgentLicenseResponseData : ISyntheticAgentLicenseResponseData, ISyntheticAgentLicenseResponseDataMutable
    {
        /// <summary>
        /// Sets nothing: the byte array starts null and both status codes start at the enum's zero
        /// value.
        /// </summary>
        public SyntheticAgentLicenseResponseData()
        {
        }

        public byte[] AcceptedLicenseDataHashed { get; set; }
        /// <summary>
        /// Returns the stored array itself, so a holder of the read-only interface can still change
        /// its elements; only the reference is read-only.
        /// </summary>
        byte[] ISyntheticAgentLicenseResponseData.AcceptedLicenseDataHashed => AcceptedLicenseDataHashed;
        byte[] ISyntheticAgentLicenseResponseDataMutable.AcceptedLicenseDataHashed { get => AcceptedLicenseDataHashed; set => AcceptedLicenseDataHashed = value; }

        public AvailableSchedulerStatusCode LicenseStatusCode { get; set; }
        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseData.LicenseStatusCode => LicenseStatusCode;
        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseDataMutable.LicenseStatusCode { get => LicenseStatusCode; set => LicenseStatusCode = value; }

        public AvailableSchedulerStatusCode SchedulerStatusCode { get; set; }
        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseData.SchedulerStatusCode => SchedulerStatusCode;
        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseDataMutable.SchedulerStatusCode { get => SchedulerStatusCode; set => SchedulerStatusCode = value; }

        public byte Version { get; set; }
        byte ISyntheticAgentLicenseResponseData.Version => Version;
        byte ISyntheticAgentLicenseResponseDataMutable.Version { get => Version; set => Version = value; }
    }
}
