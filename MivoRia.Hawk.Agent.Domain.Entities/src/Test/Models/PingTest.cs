/*
 * Extends BaseTest with an attempt count and a buffer size held as a Bytes value. The explicit
 * IPingTestMutable members forward to these properties.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class PingTest : BaseTest, IPingTest, IPingTestMutable
    {

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x0
        /// </summary>
        #region Public Properties
        public int AttemptCount { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x10
        /// </summary>
        public Bytes BufferSize { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// The count is zero by default. Negative counts are stored unchanged because no check
        /// runs.
        /// </summary>
        int IPingTestMutable.AttemptCount
        {
            get { return AttemptCount; }
            set { AttemptCount = value; }
        }

        /// <summary>
        /// The Bytes type keeps the buffer size tied to its unit rather than leaving it as a bare
        /// int.
        /// </summary>
        Bytes IPingTestMutable.BufferSize
        {
            get { return BufferSize; }
            set { BufferSize = value; }
        }

        #endregion Explicit Interface Properties
    }
}
