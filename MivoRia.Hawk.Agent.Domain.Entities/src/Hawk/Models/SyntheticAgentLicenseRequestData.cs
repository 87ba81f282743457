/*
 * Carries three strings from a caller. One interface exposes them read-only and another
 * read-write, and both forward to the same public auto-properties with no checks.
 */
using System.Collections.Concurrent;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// A simple minimum-memory data structure to contain request data from an external service that needs to convey the identity hints of a Synthetic node.
    /// </summary>
    internal class SyntheticAgentLicenseRequestData : ISyntheticAgentLicenseRequestData, ISyntheticAgentLicenseRequestDataMutable
    {

        #region State

        /// <summary>
        /// Any string is accepted, including null or empty, and each property stays null until set.
        /// </summary>
        public string License {get; set;}
        /// <summary>
        /// Kept as text, so no address format is parsed or enforced here.
        /// </summary>
        public string MACAddress {get; set;}
        public string MachineName {get; set;}

        #endregion State


        #region StateChange

        #region InterfaceImplementation_ISyntheticAgentLicenseRequestData

        string ISyntheticAgentLicenseRequestData.License
        {
            get { return License; }
        }


        string ISyntheticAgentLicenseRequestData.MACAddress
        {
            get { return MACAddress; }
        }


        string ISyntheticAgentLicenseRequestData.MachineName
        {
            get { return MachineName; }
        }


        #endregion InterfaceImplementation_ISyntheticAgentLicenseRequestData


        #region InterfaceImplementation_ISyntheticAgentLicenseRequestDataMutable

        /// <summary>
        /// The mutable view writes the same backing property that the read-only view reads, so an
        /// assignment here is visible through either interface immediately.
        /// </summary>
        string ISyntheticAgentLicenseRequestDataMutable.License
        {
            get { return License; }
            set { License = value; }
        }


        string ISyntheticAgentLicenseRequestDataMutable.MACAddress
        {
            get { return MACAddress; }
            set { MACAddress = value; }
        }


        string ISyntheticAgentLicenseRequestDataMutable.MachineName
        {
            get { return MachineName; }
            set { MachineName = value; }
        }


        #endregion InterfaceImplementation_ISyntheticAgentLicenseRequestDataMutable

        #endregion StateChange


    }
    /* End Of Class SyntheticAgentLicenseRequestData */



}
/* End Of File */
