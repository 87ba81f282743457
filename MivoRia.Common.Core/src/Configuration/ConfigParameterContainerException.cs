/*
 * Derives a serializable exception type from Exception, offering the usual empty, message,
 * message-with-inner and serialization constructors, each only passing its arguments on to the
 * base.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.Configuration
{
  [Serializable]
  public class ConfigParameterContainerException : Exception
  {
    public ConfigParameterContainerException()
      : base()
    {
    }
    public ConfigParameterContainerException(string msg)
      : base(msg)
    {
    }
    public ConfigParameterContainerException(string msg, Exception innerEx)
      : base(msg,
             innerEx)
    {
    }
    protected ConfigParameterContainerException(SerializationInfo info,
                                               StreamingContext context)
      : base(info,
             context)
    {
    }
  }
}
