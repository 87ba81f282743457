/*
 * Extends the shared monitor result with browser data: the target URL, an optional SSL certificate
 * summary and one BrowserStepResultsModel per step. Each step pairs page timing metrics in
 * BrowserPageResultModel with its list of waterfall request results. Each step also has its own
 * error message, separate from the run-level ErrorMessage inherited from MonitorTestResultsModel.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Results
{
    public class BrowserMonitorTestResultsModel : MonitorTestResultsModel
    {
        public string TargetUrl { get; internal set; }

        /// <summary>
        /// Defaults to an empty array, so a result with no steps enumerates cleanly.
        /// </summary>
        public IReadOnlyList<BrowserStepResultsModel> StepResults { get; internal set; } = Array.Empty<BrowserStepResultsModel>();

        public SslCertificateInfoModel SslCertificateInfo { get; internal set; }
    }

    public class BrowserPageResultModel
    {
        /// <summary>
        /// Every page metric is nullable, so an unset metric stays null rather than 0.
        /// </summary>
        public double? AboveTheFoldTimeMSec { get; internal set; }

        public float? AverageFramesPerSecond { get; internal set; }

        public double? CumulativeLayoutShift { get; internal set; }

        public double? DocumentCompleteTimeMSec { get; internal set; }

        public double? DomContentLoadedEventTimeMSec { get; internal set; }

        public double? DomInteractiveTimeMSec { get; internal set; }

        public double? DomTimeMSec { get; internal set; }

        public double? FirstContentfulPaintTimeMSec { get; internal set; }

        public double? FirstPaintTimeMSec { get; internal set; }

        public double? LargestContentfulPaintTimeMSec { get; internal set; }

        public double? TimeToInteractiveMSec { get; internal set; }

        public double? TitleTimeMSec { get; internal set; }

        public double? TotalBlockingTimeMSec { get; internal set; }

        public double? VisuallyCompleteTimeMSec { get; internal set; }
    }

    public class BrowserStepResultsModel
    {
        public int StepIndex { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>
        /// Null until set; unlike the request list below, it has no empty default.
        /// </summary>
        public BrowserPageResultModel PageResult { get; internal set; }

        public IReadOnlyList<WaterfallRequestResultModel> WaterfallRequestResults { get; internal set; } = Array.Empty<WaterfallRequestResultModel>();

        public string ErrorMessage { get; internal set; }
    }
}
