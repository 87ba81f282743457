/*
 * Exception that carries the reason a machine request was rejected and a flag saying whether that
 * request was recorded, both settable after construction.
 */
using System;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using bw = MivoRia.Common.Core.Web.HttpHeaderUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    
    /// <summary>
    /// A custom exception thrown when an invalid machine request is received.
    /// </summary>
    public class InvalidMachineRequestException : Exception
    {
        public bool WasInvalidRequestRecorded { get; set; }

        public bw.InvalidMachineReason InvalidReason { get; set; }

        /// <summary>
        /// A null message is replaced by an empty string, so Message is empty rather than the base
        /// class's default text.
        /// </summary>
        public InvalidMachineRequestException(bw.InvalidMachineReason invalidReason, string? message = null, bool wasInvalidRequestRecorded = false)
            : base(message ?? string.Empty)
        {
            InvalidReason = invalidReason;
            WasInvalidRequestRecorded = wasInvalidRequestRecorded;
        }

        /// <summary>
        /// Leaves InvalidReason at its enum default and the recorded flag false.
        /// </summary>
        public InvalidMachineRequestException()
            : base()
        {

        }
    }
}
