namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The type of error that occured when attempting to report a server's health through the partition server.
    /// </summary>
    public enum PartitionReportServerErrorType
    {
        /// <summary>
        /// Occured when the partition server cannot accept a new messaging connection as the message queue 
        /// is at its maximum capacity.
        /// </summary>
        QueueFull = 0,

        /// <summary>
        /// Occured when the partition server did not receive a value in after the timeout.
        /// </summary>
        NoValue = 1,

        /// <summary>
        /// Occured when the partition server failed to respond after accepting the incoming message.
        /// </summary>
        NoResponse = 2
    }
}
