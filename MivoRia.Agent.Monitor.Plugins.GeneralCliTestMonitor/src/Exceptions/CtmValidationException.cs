#region

using System;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

/// <summary>
///     Exception that describes validation issues for CTM artifacts
/// </summary>
internal class CtmValidationException : ApplicationException
{
    #region Constructors

    public CtmValidationException(string message) : base(message)
    {
    }

    public CtmValidationException(string message, Exception innerEx) : base(message, innerEx)
    {
    }

    #endregion
}
