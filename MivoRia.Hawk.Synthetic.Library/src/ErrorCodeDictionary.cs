using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Legacy error codes that the transaction checks put on a step's page metric.
    /// </summary>
    public static class ErrorCodeDictionary
    {
        /// <summary>
        /// An assert (checkpoint) of a transaction step failed.
        /// </summary>
        public const ushort CheckpointFailureErrorCode = (ushort)WinHttpErrorCode.OtherTransactionStepItemFailure;
    }
}
