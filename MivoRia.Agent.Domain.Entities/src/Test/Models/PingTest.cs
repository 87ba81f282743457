/*
 * Holds ping settings on BaseTest: an attempt count, a buffer size as a Bytes value and a
 * continuous run frequency, each forwarded by an explicit IPingTestMutable member.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class PingTest : BaseTest, IPingTest, IPingTestMutable
    {
        /// <summary>
        /// Not nullable, so an unset count reads as 0.
        /// </summary>
        public int AttemptCount { get; set; }

        public Bytes BufferSize { get; set; }

        public short ContinuousFrequencyMSec { get; set; }

        #region Implementation of IPingTestMutable

        int IPingTestMutable.AttemptCount
        {
            get => AttemptCount;
            set => AttemptCount = value;
        }

        Bytes IPingTestMutable.BufferSize
        {
            get => BufferSize;
            set => BufferSize = value;
        }

        short IPingTestMutable.ContinuousFrequencyMSec
        {
            get => ContinuousFrequencyMSec;
            set => ContinuousFrequencyMSec = value;
        }
        #endregion

    }
}
