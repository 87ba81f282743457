/*
 * Defines a serializable exception type whose constructors pass the message, inner exception or
 * serialization data straight to the Exception base.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Api.Insight.Core {
  [Serializable]
  public class JobException : Exception {

    //
    // Constructors
    //
    public JobException() {/*do nothing*/}

    public JobException(string msg) : base(msg) {
      return;
    }

    public JobException(string msg, Exception innerEx) : base(msg, innerEx) {
      return;
    }

    /// <summary>
    /// Deserialization constructor, needed so a [Serializable] exception can be rebuilt from its
    /// SerializationInfo.
    /// </summary>
    protected JobException(SerializationInfo info, StreamingContext context) : base(info, context) {}
  }
}
