/*
 * A license reply with a hashed byte array of accepted license data and two status codes.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface ISyntheticAgentLicenseResponseData
    {
        byte[] AcceptedLicenseDataHashed { get; }
        /// <summary>
        /// LicenseStatusCode and SchedulerStatusCode share the AvailableSchedulerStatusCode enum,
        /// so one set of codes covers both results.
        /// </summary>
        AvailableSchedulerStatusCode LicenseStatusCode { get; }
        AvailableSchedulerStatusCode SchedulerStatusCode { get; }
    }

    public interface ISyntheticAgentLicenseResponseDataMutable
    {
        byte[] AcceptedLicenseDataHashed { get; set; }
        AvailableSchedulerStatusCode LicenseStatusCode { get; set; }
        AvailableSchedulerStatusCode SchedulerStatusCode { get; set; }
    }
}
