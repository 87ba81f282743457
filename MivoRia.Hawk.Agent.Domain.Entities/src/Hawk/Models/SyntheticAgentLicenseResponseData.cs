/*
 * Carries a hashed byte array and two status codes of the same enumeration type. They sit behind a
 * read-only getter view and a mutable getter-and-setter view, and both views forward to the public
 * auto-properties.
 */
using System.Collections.Concurrent;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// A simple minimum-memory data structure to contain response data for an external service that needs to convey identity information about a Synthetic node.
    /// </summary>
    internal class SyntheticAgentLicenseResponseData : ISyntheticAgentLicenseResponseData, ISyntheticAgentLicenseResponseDataMutable
    {

        #region State

        /// <summary>
        /// The getter returns the stored array itself, so the read-only view does not stop a holder
        /// from changing its bytes. The property stays null until assigned.
        /// </summary>
        public byte[] AcceptedLicenseDataHashed {get; set;}
        /// <summary>
        /// Both status properties share the AvailableSchedulerStatusCode type. An unset value reads
        /// as the enumeration's zero value, and since no check is made, any integer cast to the
        /// enumeration can be stored.
        /// </summary>
        public AvailableSchedulerStatusCode LicenseStatusCode {get; set;}
        public AvailableSchedulerStatusCode SchedulerStatusCode {get; set;}

        #endregion State


        #region StateChange

        #region InterfaceImplementation_ISyntheticAgentLicenseResponseData

        byte[] ISyntheticAgentLicenseResponseData.AcceptedLicenseDataHashed
        {
            get { return AcceptedLicenseDataHashed; }
        }


        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseData.LicenseStatusCode
        {
            get { return LicenseStatusCode; }
        }


        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseData.SchedulerStatusCode
        {
            get { return SchedulerStatusCode; }
        }


        #endregion InterfaceImplementation_ISyntheticAgentLicenseResponseData


        #region InterfaceImplementation_ISyntheticAgentLicenseResponseDataMutable

        byte[] ISyntheticAgentLicenseResponseDataMutable.AcceptedLicenseDataHashed
        {
            get { return AcceptedLicenseDataHashed; }
            set { AcceptedLicenseDataHashed = value; }
        }


        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseDataMutable.LicenseStatusCode
        {
            get { return LicenseStatusCode; }
            // Setting one status code leaves the other untouched, because the two are stored
            // independently.
            set { LicenseStatusCode = value; }
        }


        AvailableSchedulerStatusCode ISyntheticAgentLicenseResponseDataMutable.SchedulerStatusCode
        {
            get { return SchedulerStatusCode; }
            set { SchedulerStatusCode = value; }
        }


        #endregion InterfaceImplementation_ISyntheticAgentLicenseResponseDataMutable

        #endregion StateChange


    }
    /* End Of Class SyntheticAgentLicenseResponseData */



}
/* End Of File */
