/*
 * Describes one problem found while deserializing: its type, an optional message, and the trace of
 * keys and names that led to it. Each type falls into exactly one of four groups: None; warning
 * (TooLongTruncated, UnknownByteKey, InvalidEnum); fatal (Unknown, EndOfStream, JsonTooDeep); or
 * error (every other type). SerializationContext.AddError uses these groups to decide whether to
 * record the problem and go on, or to throw a SerializationException. Errors built from an
 * exception get their type from a MessagePack read status, from end of stream, or default to
 * Unknown.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Generic description of a deserialization error.
    /// </summary>
    public class DeserializationError
    {
        /// <summary>
        /// Type of the error.
        /// </summary>
        public DeserializationErrorType Type { get; }

        /// <summary>
        /// Optional context free message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Error is the catch-all group: any type that is not None, fatal or a warning, such as
        /// WrongType or RequiredFieldMissing. SerializationContext throws for these only when it is
        /// not collecting errors.
        /// </summary>
        public bool IsError => Type != DeserializationErrorType.None && !IsFatal && !IsWarning;
        /// <summary>
        /// Fatal types always make SerializationContext.AddError throw, even while errors are being
        /// collected.
        /// </summary>
        public bool IsFatal => Type == DeserializationErrorType.Unknown ||
                               Type == DeserializationErrorType.EndOfStream ||
                               Type == DeserializationErrorType.JsonTooDeep;

        public bool IsWarning => IsWarningForErrorType(Type);

        /// <summary>
        /// Serialization trace for this error.
        /// </summary>
        public SerializationContext.SerializationTrace[] Trace { get; private set; }

        /// <summary>
        /// Wraps a single trace entry in a one-element array. SerializationContext uses this for a
        /// too-deep error when it is not collecting errors.
        /// </summary>
        public DeserializationError(SerializationContext.SerializationTrace trace,
            DeserializationErrorType type, string message = null)
            : this(new[] { trace }, type, message)
        {
        }

        /// <summary>
        /// The type comes from the exception. For a MessagePackException, its Status goes through
        /// ConvertErrorType. An EndOfStreamException gives EndOfStream, and any other exception
        /// gives Unknown; both of these are fatal. The message always comes from the exception.
        /// </summary>
        internal DeserializationError(SerializationContext.SerializationTrace[] trace, Exception ex)
        {
            var msgPackEx = ex as MessagePackException;
            if (msgPackEx != null)
            {
                Type = ConvertErrorType(msgPackEx.Status);
            }
            else
            {
                var eosEx = ex as System.IO.EndOfStreamException;
                if (eosEx != null)
                {
                    Type = DeserializationErrorType.EndOfStream;
                }
                else
                {
                    Type = DeserializationErrorType.Unknown;
                }
            }
            Trace = trace;
            Message = ex.Message;
        }

        internal DeserializationError(SerializationContext.SerializationTrace[] trace, DeserializationErrorType type, string message)
        {
            Type = type;
            Message = message;
            Trace = trace;
        }

        /// <summary>
        /// Is the error type a warning based on the type?
        /// </summary>
        /// <param name="errorType">Error type of the deserialization error.</param>
        /// <returns>True, if the deserialization error type is considered a
        /// warning instead of an error that could cause problems.</returns>
        public static bool IsWarningForErrorType(DeserializationErrorType errorType)
        {
            // SerializationContext.AddError also calls this. When it is not collecting, it returns
            // null for these types without building an error at all.
            switch (errorType)
            {
                case DeserializationErrorType.TooLongTruncated:
                case DeserializationErrorType.UnknownByteKey:
                case DeserializationErrorType.InvalidEnum:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a MsgPack error to a <see cref="DeserializationErrorType"/>.
        /// </summary>
        /// <param name="status"><see cref="JsonObject.JsonMessagePackReadStatus"/></param>
        public static DeserializationErrorType ConvertErrorType(JsonObject.JsonMessagePackReadStatus status)
        {
            // A status with no case here becomes Unknown, which is fatal. WrongByteCode, by
            // contrast, maps to WrongType, which is a plain error.
            switch (status)
            {
                case JsonObject.JsonMessagePackReadStatus.Ok:
                    return DeserializationErrorType.None;
                case JsonObject.JsonMessagePackReadStatus.InvalidDateTime:
                    return DeserializationErrorType.InvalidDateFormat;
                case JsonObject.JsonMessagePackReadStatus.InvalidIPAddress:
                    return DeserializationErrorType.InvalidIPAddress;
                case JsonObject.JsonMessagePackReadStatus.WrongByteCode:
                    return DeserializationErrorType.WrongType;
            }
            return DeserializationErrorType.Unknown;
        }

        /// <summary>
        /// For example, an InvalidEnum error with message "x" and no trace gives "Warning: Status:
        /// InvalidEnum, Message: x (No Trace)". With a trace, each SerializationTrace entry follows
        /// on its own line after "Trace:".
        /// </summary>
        public override string ToString()
        {
            string status;
            if(IsWarning)
            {
                status = "Warning: ";
            }
            else if(IsFatal)
            {
                status = "Fatal: ";
            }
            else
            {
                status = "Error: ";
            }
            status += "Status: " + Type;
            if (Message != null)
            {
                status += ", Message: " + Message;
            }
            if((Trace?.Length ?? 0) == 0)
            {
                return status + " (No Trace)";
            }
            return status + Environment.NewLine + "Trace:" + Environment.NewLine + string.Join(Environment.NewLine, Trace);
        }

        /// <summary>
        /// Types of deserialization error.
        /// </summary>
        public enum DeserializationErrorType
        {
            None = 0,
            WrongType = 1,
            InvalidClassKey = 2,
            TooLongTruncated = 3,
            OutOfRange = 4,
            RequiredFieldMissing = 5,
            ExpectedNonNull = 6,
            EndOfStream = 7,
            UnknownByteKey = 8,
            JsonTooDeep = 9,
            InvalidEnum = 10,
            InvalidBinaryData = 11,
            InvalidDateFormat = 12,
            InvalidIPAddress = 13,
            Unknown = 255
        }
    }
}
