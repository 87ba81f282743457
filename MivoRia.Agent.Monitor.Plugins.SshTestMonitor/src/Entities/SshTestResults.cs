/*
 * Holds the results of a whole SSH test, made of a single page of steps created with the object,
 * plus the overall test timeframe. AddStep and CurrentStep pass straight through to that page.
 * MonitorResults and OtherData are built on first read and then cached.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;

internal class SshTestResults : ITestResults
{
    private Dictionary<string, object> _otherData;
    private List<IMonitorTestResults> _pageResults;
    private readonly Timestamp _testBeginTimestamp;
    private Timestamp _testEndTimestamp;

    private SshTestResults(Timestamp testBeginTimestamp)
    {
        _testBeginTimestamp = testBeginTimestamp;
    }

    public SshStepResults CurrentStep
    {
        get
        {
            // This is null while the page has no steps.
            return CurrentPage.CurrentStep;
        }
    }

    /// <summary>
    /// This page is created once per results object and is the only page ever reported.
    /// </summary>
    public SshMonitorTestResults CurrentPage { get; } = new SshMonitorTestResults();

    public IReadOnlyList<IMonitorTestResults> MonitorResults
    {
        get
        {
            if (_pageResults == null)
            {
                // The single page is wrapped in a one-element list on the first read.
                _pageResults = new List<IMonitorTestResults>()
                {
                    CurrentPage
                };
            }

            return _pageResults;
        }
    }

    public IReadOnlyDictionary<string, object> OtherData
    {
        get
        {
            if (_otherData == null)
            {
                // The timeframe is computed once and cached. SetEndTime must therefore run before
                // the first read of OtherData, or the cached timeframe keeps the end timestamp as
                // it was at that moment.
                _otherData = new Dictionary<string, object>
                {
                    {
                        "common.results.metrics.timeframe.test", new TimeFrame(_testBeginTimestamp, _testEndTimestamp)
                    }
                };
            }

            return _otherData;
        }
    }

    public SshStepResults AddStep()
    {
        return CurrentPage.AddStep();
    }

    public static SshTestResults Create(Timestamp testBeginTimestamp)
    {
        return new SshTestResults(testBeginTimestamp);
    }

    public void SetEndTime(Timestamp testEndTimestamp)
    {
        _testEndTimestamp = testEndTimestamp;
    }
}
