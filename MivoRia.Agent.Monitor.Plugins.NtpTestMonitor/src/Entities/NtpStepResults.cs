/*
 * Gathers the metric items of one NTP test step and derives a step-level error code and result
 * data from them.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRiaAgentDomainValueTypesTimeTimeFrame = MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class NtpStepResults : IStepResults
{
    private readonly List<IMetricItem> _metrics = new();
    private Dictionary<string, object> _otherData;

    private NtpStepResults()
    {
    }

    public IReadOnlyDictionary<string, object> OtherData
    {
        get
        {
            // Built on first read and cached, so StepTiming and ErrorCode must be set before
            // OtherData is read. The step timeframe key is always present; the error code only
            // when it is non-empty.
            if (_otherData == null)
            {
                _otherData = new Dictionary<string, object>
                {
                    {"common.results.metrics.timeframe.step", StepTiming}
                };
                if (!string.IsNullOrEmpty(ErrorCode))
                    _otherData["common.results.error-code"] = ErrorCode;
            }

            return _otherData;
        }
    }

    public IReadOnlyList<IMetricItem> Metrics => _metrics;

    public IPageResult PageResult => null;
    public string ErrorCode { get; set; }
    public MivoRiaAgentDomainValueTypesTimeTimeFrame StepTiming { get; set; }

    /// <summary>
    /// The item must be an NtpMetrics or the cast throws. Its error code becomes the step's unless
    /// it is blank or one of the two unknown-failure codes. So with metrics carrying
    /// dns-resolution-failure then unknown-failure, the step keeps dns-resolution-failure.
    /// </summary>
    public void AddMetric(IMetricItem metricItem)
    {
        _metrics.Add(metricItem);
        var item = (NtpMetrics) metricItem;
        if (!string.IsNullOrWhiteSpace(item.ErrorCode) &&
            !item.ErrorCode.Equals("cp-ntp.results.error.unknown-failure") &&
            !item.ErrorCode.Equals("cp-ntp.results.error.unknown-internal-failure"))
            ErrorCode = item.ErrorCode;
    }

    public static NtpStepResults Create()
    {
        return new NtpStepResults();
    }
}
