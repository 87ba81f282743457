/*
 * Records one problem found while deserializing: its type, an optional message and the
 * SerializationContext trace entries for where it happened. Each type other than None falls into
 * exactly one severity. Unknown, EndOfStream and JsonTooDeep are fatal; TooLongTruncated,
 * UnknownByteKey and InvalidEnum are warnings; every other type is an error. An exception can be
 * turned into an error: a MessagePackException is mapped from its status, an EndOfStreamException
 * becomes EndOfStream, and anything else becomes Unknown.
 */
using System;
using static System.Environment;
using System.Linq;

namespace MivoRia.Common.Core.IO {
    public class DeserializationError {
        /// <summary>
        /// After WrongType = 1 the values count up implicitly (InvalidClassKey is 2, and so on),
        /// while Unknown is fixed at 255.
        /// </summary>
        public enum DeserializationErrorType {
            None = 0,
            WrongType = 1,
            InvalidClassKey,
            TooLongTruncated,
            OutOfRange,
            RequiredFieldMissing,
            ExpectedNonNull,
            EndOfStream,
            UnknownByteKey,
            JsonTooDeep,
            InvalidEnum,
            InvalidBinaryData,
            InvalidDateFormat,
            InvalidIPAddress,
            Unknown = 255,
        }
        public DeserializationErrorType Type { get; }
        public string Message { get; }
        /// <summary>
        /// None is neither an error, a warning nor fatal. Every other type is exactly one of the
        /// three.
        /// </summary>
        public bool IsError => Type != DeserializationErrorType.None && !IsFatal && !IsWarning;

        public bool IsFatal {
            get {
                return this.Type == DeserializationErrorType.Unknown || this.Type == DeserializationErrorType.EndOfStream ||
                       this.Type == DeserializationErrorType.JsonTooDeep;
            }
        }

        public bool IsWarning => IsWarningForErrorType(Type);

        public static bool IsWarningForErrorType(DeserializationErrorType errorType) {
            return errorType == DeserializationErrorType.TooLongTruncated ||
                   errorType == DeserializationErrorType.UnknownByteKey ||
                   errorType == DeserializationErrorType.InvalidEnum;
        }

        public SerializationContext.SerializationTrace[] Trace { get; private set; }

        /// <summary>
        /// Wraps the single trace entry in a one-element array.
        /// </summary>
        public DeserializationError(SerializationContext.SerializationTrace trace, DeserializationErrorType type, string message = null) : this(new[] { trace }, type, message) {

        }

        /// <summary>
        /// The message always comes from the exception. A MessagePack status with no mapping ends
        /// up as Unknown and is therefore fatal.
        /// </summary>
        internal DeserializationError(SerializationContext.SerializationTrace[] trace, Exception ex) {
            if (ex is MessagePackException mpe) {
                Type = ConvertErrorType(mpe.Status);
            } else if (ex is System.IO.EndOfStreamException) {
                Type = DeserializationErrorType.EndOfStream;
            } else {
                Type = DeserializationErrorType.Unknown;
            }
            Trace = trace;
            Message = ex.Message;
        }

        internal DeserializationError(SerializationContext.SerializationTrace[] trace, DeserializationErrorType type, string message) {
            Type = type;
            Message = message;
            Trace = trace;
        }
    /// <summary>
    /// Any status not listed here, including ones added later, maps to Unknown.
    /// </summary>
    public static DeserializationErrorType ConvertErrorType(JsonObject.JsonMessagePackReadStatus status) {
            switch (status) {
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
        /// The prefix is picked by warning first, then fatal, then error; None also gets "Error: ".
        /// Example: "Warning: Status: InvalidEnum, Message: bad (No Trace)". With trace entries,
        /// each is printed on its own line under "Trace:".
        /// </summary>
        public override string ToString() {
            var result = IsWarning ? "Warning: " : IsFatal ? "Fatal: " : "Error: ";
            result += $"Status: {Type}";
            if (Message != null) result += $", Message: {Message}";
            if ((Trace?.Length ?? 0) == 0) return result + " (No Trace)";
            return result + NewLine + "Trace:" + NewLine + string.Join(NewLine, Trace);
        }
    }
}
