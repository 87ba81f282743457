/*
 * Holds the log of one test run step as a read-only view and a settable view. Each read-only
 * property is tied by attribute to a field of IMiniHarLog. Entries are the step's requests, and
 * NextStep chains to the following step's log.
 */
using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(IMiniHarLog))]
public interface ITestHar
{
    #region Instance Properties

    [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = nameof(IMiniHarLog.ErrorCode))]
    [CpEnum("WinHttpErrorCode???")]
    int ErrorCode { get; }

    [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = nameof(IMiniHarLog.ListEntries))]
    IReadOnlyList<ITestHarEntry> Entries { get; }

    /// <summary>
    /// Points to the next step's log, so a multi-step run can be walked one log at a time.
    /// </summary>
    [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = nameof(IMiniHarLog.NextStep))]
    ITestHar NextStep { get; }

    #endregion
}

/// <summary>
/// Settable counterpart used to fill a log; unlike ITestHar, it carries no mapping attributes.
/// </summary>
public interface ITestHarMutable
{
    #region Instance Properties

    [CpEnum("WinHttpErrorCode???")]
    int ErrorCode { get; set; }

    IList<ITestHarEntry> Entries { get; set; }

    ITestHar? NextStep { get; set; }

    #endregion
}
