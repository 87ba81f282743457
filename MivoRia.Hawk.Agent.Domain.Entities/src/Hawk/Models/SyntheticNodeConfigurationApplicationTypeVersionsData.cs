/*
 * Maps each application version type to a list of strings. One interface exposes the map read-only
 * and another read-write, and both work over the same dictionary instance.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// A simple minimum-memory data structure to contain configuration information for a Synthetic node.
    /// </summary>
    internal class SyntheticNodeConfigurationApplicationTypeVersionsData : ISyntheticNodeConfigurationApplicationTypeVersionsData, ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable
    {

        #region State

        /// <summary>
        /// The values are concrete List&lt;string&gt; objects, so even the read-only view hands out
        /// lists that callers can add to or remove from.
        /// </summary>
        public IDictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig { get; set; }

        #endregion State


        #region StateChange

        #region InterfaceImplementation_ISyntheticNodeConfigurationApplicationTypeVersionsData

        IReadOnlyDictionary<AvailableApplicationVersionType, List<string>> ISyntheticNodeConfigurationApplicationTypeVersionsData.DictionaryVersionTypeConfig
        {
            // A direct cast of the stored dictionary: Dictionary and ConcurrentDictionary pass,
            // and null stays null. An IDictionary without the read-only interface throws
            // InvalidCastException.
            get { return (IReadOnlyDictionary<AvailableApplicationVersionType, List<string>>) DictionaryVersionTypeConfig; }
        }


        #endregion InterfaceImplementation_ISyntheticNodeConfigurationApplicationTypeVersionsData


        #region InterfaceImplementation_ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable

        IDictionary<AvailableApplicationVersionType, List<string>> ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable.DictionaryVersionTypeConfig
        {
            get { return DictionaryVersionTypeConfig; }
            // Replacing the dictionary here swaps the instance that both views read, while earlier
            // references to the old one keep the old contents.
            set { DictionaryVersionTypeConfig = value; }
        }


        #endregion InterfaceImplementation_ISyntheticNodeConfigurationApplicationTypeVersionsDataMutable

        #endregion StateChange


    }
    /* End Of Class SyntheticNodeConfigurationApplicationTypeVersionsData */



}
/* End Of File */
