namespace MivoRia.Common.Core.Utility {
    using System;

    ///<summary>Thrown when the encryption utility cannot perform the requested operation</summary>
    [Serializable]
    public class EncryptUtilityException : Exception {
        public EncryptUtilityException() {
        }

        public EncryptUtilityException(string msg) : base(msg) {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException so callers can still inspect the original
        /// cause.
        /// </summary>
        public EncryptUtilityException(string msg, Exception innerEx) : base(msg, innerEx) {
        }
    }
}
