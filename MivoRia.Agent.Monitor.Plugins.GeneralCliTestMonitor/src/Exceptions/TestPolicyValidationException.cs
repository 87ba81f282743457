#region

using System;

#endregion

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

/// <summary>
///     Exception that describes validation issues with test polices
/// </summary>
internal class TestPolicyValidationException : ApplicationException
{
    #region Constructors

    public TestPolicyValidationException(string message) : base(message)
    {
    }

    public TestPolicyValidationException(string message, Exception innerEx) : base(message, innerEx)
    {
    }

    #endregion
}
