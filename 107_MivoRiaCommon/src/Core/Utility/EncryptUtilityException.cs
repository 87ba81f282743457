/*
 * Exception type carrying a message and an optional inner exception; the protected serialization
 * constructor pairs with [Serializable] so serialized instances can be rebuilt.
 */
namespace MivoRia.Common.Core.Utility
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class EncryptUtilityException : Exception
    {
        #region Constructors

        public EncryptUtilityException()
        { }

        public EncryptUtilityException(String msg)
            : base(msg)
        { }

        public EncryptUtilityException(String msg, Exception innerEx)
            : base(msg, innerEx)
        { }

        protected EncryptUtilityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion
    }
}
