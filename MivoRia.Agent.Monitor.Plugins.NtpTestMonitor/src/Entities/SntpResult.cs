/*
 * Carries the outcome of one SNTP request and writes it into an NtpMetrics through Apply: error
 * code, receive begin and end timestamps, parsed data and reported time.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;

internal class SntpResult
{
    private SntpResult(string errorCode, Timestamp receiveBegin, Timestamp receiveEnd, SntpData data,
        DateTime? ntpTime)
    {
        ErrorCode = errorCode;
        ReceiveBegin = receiveBegin;
        ReceiveEnd = receiveEnd;
        Data = data;
        NtpTime = ntpTime;
    }

    public string ErrorCode { get; }
    public Timestamp ReceiveBegin { get; }
    public Timestamp ReceiveEnd { get; }
    public SntpData Data { get; }
    public DateTime? NtpTime { get; }

    public static SntpResult Create(string errorCode, Timestamp receiveBegin, Timestamp receiveEnd, SntpData data,
        DateTime? ntpTime)
    {
        return new SntpResult(errorCode, receiveBegin, receiveEnd, data, ntpTime);
    }

    /// <summary>
    /// Receive timing is always written. The four time metrics are written only when Data is
    /// present, and the error code only when it is non-empty, so an error already on the metrics is
    /// never cleared. NtpTime is not copied.
    /// </summary>
    public void Apply(NtpMetrics metrics)
    {
        metrics.ReceiveTiming = new TimeFrame(ReceiveBegin, ReceiveEnd);
        if (Data != null)
        {
            metrics.LocalClockOffset = new TimeMetric(Data.LocalClockOffset);
            metrics.RoundTripDelay = new TimeMetric(Data.RoundTripDelay);
            metrics.RootDelay = new TimeMetric(Data.RootDelay);
            metrics.RootDispersion = new TimeMetric(Data.RootDispersion);
        }

        if (!string.IsNullOrEmpty(ErrorCode))
            metrics.ErrorCode = ErrorCode;
    }
}
