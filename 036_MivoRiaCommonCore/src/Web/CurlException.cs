/*
 * Exception type that only passes an optional message to its Exception base.
 */
using System;

namespace MivoRia.Common.Core.Web
{
    public class CurlException : Exception
    {
        public CurlException() { }
        public CurlException(string msg) : base(msg) { }
    }
}
