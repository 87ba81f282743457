/*
 * One class implements both interfaces over one pair of auto-properties, so both views share one
 * set of values.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

using Autofac;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class MultiTest : IMultiTest, IMultiTestMutable
    {
        public NodeId NodeId { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// These explicit members forward to the public properties, so a value set through
        /// IMultiTestMutable is read back through IMultiTest.
        /// </summary>
        NodeId IMultiTestMutable.NodeId { get => NodeId; set => NodeId = value; }
        string IMultiTestMutable.Address { get => Address; set => Address = value; }
    }
}
