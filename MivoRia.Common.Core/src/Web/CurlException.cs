/*
 * An exception that carries only an optional message, with no extra state.
 */
using System;

namespace MivoRia.Common.Core.Web
{
  public class CurlException : Exception
  {
    public CurlException()
    {
    }

    public CurlException(string msg)
      : base(msg)
    {
    }
  }
}
