using System;
using System.Web;

namespace MivoRia.Common.Core.Install
{
    /// <summary>
    /// Installer Custom exception class
    /// </summary>
    [Serializable]
    public class AutoInstallException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AutoInstallException()
            : base()
        {
        }

        /// <summary>
        /// CTOR, passing a message to Exception class
        /// </summary>
        /// <param name="msg">Message to pass to Exception class</param>
        public AutoInstallException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// CTOR, passing an innerException to Exception class
        /// </summary>
        /// <param name="msg">Message to pass to Exception class</param>
        /// <param name="innerEx">innerException to pass to Exception class</param>
        public AutoInstallException(string msg, Exception innerEx)
            : base(msg, innerEx)
        {
        }
    }
}
