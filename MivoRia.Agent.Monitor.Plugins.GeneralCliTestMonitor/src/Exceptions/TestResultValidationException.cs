#region

using System;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

/// <summary>
///     Exception that describes validation issues with test results format
/// </summary>
internal class TestResultValidationException : ApplicationException
{
    #region Constructors

    public TestResultValidationException(string message) : base(message)
    {
    }

    public TestResultValidationException(string message, Exception innerEx) : base(message, innerEx)
    {
    }

    #endregion
}
