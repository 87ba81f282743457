#region

using System;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

/// <summary>
///     Exception that describes read-type issues for CTM artifacts
/// </summary>
internal class CtmReaderException : ApplicationException
{
    #region Constructors

    public CtmReaderException(string message) : base(message)
    {
    }

    public CtmReaderException(string message, Exception innerEx) : base(message, innerEx)
    {
    }

    #endregion
}
