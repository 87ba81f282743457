using System;
using System.Net.NetworkInformation;
using SysIOStream = System.IO.Stream;
using System.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Exception thrown when unable to deserialize a JSON string into an object.
    /// </summary>
    public class JsonDeserializerException : Exception
    {
        /// <param name="message">Message describing the error.</param>
        public JsonDeserializerException(string message) : base(message)
        {
        }
    }
}
