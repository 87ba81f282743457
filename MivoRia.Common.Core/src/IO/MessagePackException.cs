using System;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Exception thrown when unable to deserialize an MSGPack object.
    /// </summary>
    public class MessagePackException : Exception
    {
        /// <summary>
        /// Byte code that was unable to be serialized.
        /// </summary>
        public byte ByteCode
        {
            get;
        }

        /// <summary>
        /// Status of read – reason why it was not successful.
        /// </summary>
        public JsonObject.JsonMessagePackReadStatus Status
        {
            get;
        }

        /// <param name="message">Message describing the error.</param>
        /// <param name="byteCode">ByteCode associated with the error.</param>
        /// <param name="status">Status of deserialization.</param>
        public MessagePackException(string message, byte byteCode, JsonObject.JsonMessagePackReadStatus status) : base(message)
        {
            // Get-only auto-properties can only be assigned in the constructor, so an instance
            // keeps the byte and status it was created with.
            ByteCode = byteCode;
            Status = status;
        }
    }
}
