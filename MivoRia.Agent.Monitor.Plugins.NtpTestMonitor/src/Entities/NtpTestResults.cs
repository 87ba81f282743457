/*
 * Top-level result of one NTP test: a single page, CurrentPage, that collects steps, plus the
 * overall test timeframe. The begin time is fixed by Create. The end time comes later through
 * SetEndTime, and both end up in OtherData.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRiaAgentDomainValueTypesTime=MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class NtpTestResults : ITestResults
{
    private readonly MivoRiaAgentDomainValueTypesTime.Timestamp _testBeginTimestamp;
    private Dictionary<string, object> _otherData;
    private List<IMonitorTestResults> _pageResults;
    private MivoRiaAgentDomainValueTypesTime.Timestamp _testEndTimestamp;

    private NtpTestResults(MivoRiaAgentDomainValueTypesTime.Timestamp testBeginTimestamp)
    {
        _testBeginTimestamp = testBeginTimestamp;
    }

    public IReadOnlyDictionary<string, object> OtherData
    {
        get
        {
            // Built once on the first read from the begin and end timestamps. SetEndTime therefore
            // has to be called before anything reads OtherData; a later SetEndTime is not
            // reflected.
            if (_otherData == null)
                _otherData = new Dictionary<string, object>
                {
                    {
                        "common.results.metrics.timeframe.test", new MivoRiaAgentDomainValueTypesTime.TimeFrame(_testBeginTimestamp, _testEndTimestamp)
                    }
                };

            return _otherData;
        }
    }

    public IReadOnlyList<IMonitorTestResults> MonitorResults
    {
        get
        {
            // Lazily wraps the one page in a list; it never holds any page but CurrentPage.
            if (_pageResults == null)
                _pageResults = new List<IMonitorTestResults>
                {
                    CurrentPage
                };

            return _pageResults;
        }
    }

    /// <summary>
    /// Delegates to the page, so it is null until the first AddStep.
    /// </summary>
    public NtpStepResults CurrentStep => CurrentPage.CurrentStep;

    public NtpMonitorTestResults CurrentPage { get; } = new();

    public static NtpTestResults Create(MivoRiaAgentDomainValueTypesTime.Timestamp testBeginTimestamp)
    {
        return new NtpTestResults(testBeginTimestamp);
    }

    public void AddStep(NtpStepResults stepResults)
    {
        CurrentPage.AddStep(stepResults);
    }

    public void SetEndTime(MivoRiaAgentDomainValueTypesTime.Timestamp testEndTimestamp)
    {
        _testEndTimestamp = testEndTimestamp;
    }
}
