using System;
using System.Runtime.Serialization;


namespace MivoRia.Api.Insight.Core
{
    [Serializable()]
    public class JsonObjectException : Exception
    {
        public JsonObjectException()
        { }

        public JsonObjectException(string msg) : base(msg)
        { }

        public JsonObjectException(string msg, Exception innerEx) : base(msg, innerEx)
        { }

        /// <summary>
        /// The message is the member name, so ErrorType.InvalidArraySize gives "InvalidArraySize".
        /// Renaming a member changes the message text.
        /// </summary>
        public JsonObjectException(ErrorType errorType)
            : base(errorType.ToString())
        {
        }

        /// <summary>
        /// Enum for accessing error types which avoids hard-coded error messages in the code.
        /// </summary>
        /// <remarks>
        /// Please keep in mind that order matters! Start off with anything you like, but make sure that
        /// means of the error type don't change once you've made a decision! Always add new values at the
        /// end of the enum.
        /// </remarks>
        public enum ErrorType
        {
            /// <summary>
            /// None is 0, so a default or unset ErrorType reads as None.
            /// </summary>
            None
            , ExpectedStringObject
            , ExpectedIntegerObject
            , ExpectedFloatObject
            , ExpectedArrayObject
            , ExpectedDictionaryObject
            , ExpectedBooleanObject
            , ExpectedNull
            , InvalidStringObject
            , InvalidIntegerObject
            , InvalidFloatObject
            , InvalidBooleanObject
            , InvalidArraySize
            , InvalidDictionarySize
            , IsNull
        }

        /// <summary>
        /// Serialization calls this constructor to rebuild the exception from SerializationInfo;
        /// the [Serializable] type needs it to deserialize.
        /// </summary>
        protected JsonObjectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
