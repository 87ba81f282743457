/*
 * Adds a continuous run frequency to WebTest, with the explicit mutable member forwarding to the
 * same property.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class EmulatedTest : WebTest, IEmulatedTest, IEmulatedTestMutable
    {
        /// <summary>
        /// A short, so the largest value it can hold is 32767 ms.
        /// </summary>
        public short ContinuousFrequencyMSec { get; set; }

        #region Implementation of IEmulatedTestMutable

        short IEmulatedTestMutable.ContinuousFrequencyMSec
        {
            get => ContinuousFrequencyMSec;
            set => ContinuousFrequencyMSec = value;
        }

        #endregion
    }
}
