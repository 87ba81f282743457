using System;
using System.Runtime.Serialization;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    ///     Represents an instantaneous test request exception.
    /// </summary>
    [Serializable]
    public class SyntheticNodeTestInstantaneousUtilityException : Exception
    {
        /// <summary>
        /// Null when the exception was built without an error type; the utility always supplies
        /// one, Server for no response and Client for an empty reply.
        /// </summary>
        public PartitionReportServerErrorType? ErrorType { get; set; }
        /// <summary>
        ///     Initializes a new instance of the <see cref="SyntheticNodeTestInstantaneousUtilityException" /> class.
        /// </summary>
        public SyntheticNodeTestInstantaneousUtilityException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SyntheticNodeTestInstantaneousUtilityException" /> class.
        /// </summary>
        public SyntheticNodeTestInstantaneousUtilityException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Lets callers tell a server that never answered apart from one that answered with an
        /// empty body, which both raise this exception and are retried.
        /// </summary>
        public SyntheticNodeTestInstantaneousUtilityException(PartitionReportServerErrorType errorType, string msg) : base(msg) => ErrorType = errorType;
        /// <summary>
        ///     Initializes a new instance of the <see cref="SyntheticNodeTestInstantaneousUtilityException" /> class.
        /// </summary>
        public SyntheticNodeTestInstantaneousUtilityException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SyntheticNodeTestInstantaneousUtilityException" /> class.
        /// </summary>
        protected SyntheticNodeTestInstantaneousUtilityException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
