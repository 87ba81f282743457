/*
 * Holds an address and a node identifier; each explicit IMultiTestTypeMutable member reads and
 * writes the matching public property, so both views always agree.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// Pairs an address with a node; not derived from BaseTest.
    /// </summary>
    internal class MultiTestType : IMultiTestType, IMultiTestTypeMutable
    {
        public string Address { get; set; }

        public NodeId NodeId { get; set; }

        #region Implementation of IMultiTestTypeMutable

        /// <summary>
        /// Explicit members are reachable only through an IMultiTestTypeMutable reference; no
        /// checks run, so null or empty values are stored as given.
        /// </summary>
        string IMultiTestTypeMutable.Address
        {
            get => Address;
            set => Address = value;
        }

        NodeId IMultiTestTypeMutable.NodeId
        {
            get => NodeId;
            set => NodeId = value;
        }
        #endregion
    }
}
