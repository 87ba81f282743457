/*
 * Turns one step's page metrics dictionary into a page result model. Twelve timing and rendering
 * metrics are each read by a fixed key, and script errors are built from the same dictionary by
 * the injected converter. Map and MapInto both run ValidateStepResults first, so a step with a
 * null page result, null page metrics or null OtherData throws ArgumentNullException before any
 * field is written. Map allocates a fresh model and then calls MapInto, which validates the source
 * a second time.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

internal class BrowserPageResultMapper : IMapper<IStepResults, BrowserPageResultModel>
{
    private readonly IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyList<BrowserScriptErrorResultModel>> _scriptErrorsConverter;

    /// <summary>
    /// The converter is required at construction, so a null one fails here with
    /// ArgumentNullException rather than later during mapping.
    /// </summary>
    public BrowserPageResultMapper(IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyList<BrowserScriptErrorResultModel>> scriptErrorsConverter) => _scriptErrorsConverter = scriptErrorsConverter ?? throw new ArgumentNullException(nameof(scriptErrorsConverter));

    public BrowserPageResultModel Map(IStepResults source)
    {
        ValidateStepResults(source);
        BrowserPageResultModel result = new BrowserPageResultModel();

        MapInto(source, result);

        return result;
    }

    public void MapInto(IStepResults source, BrowserPageResultModel destination)
    {
        // Source validation runs before the destination check, so an invalid source is reported
        // first even when the destination is also null.
        ValidateStepResults(source!);

        ArgumentNullException.ThrowIfNull(destination, nameof(destination));

        // ValidateStepResults has already ensured that PageResult and PageMetrics are non-null
        // here.
        IReadOnlyDictionary<string, object> metrics = source.PageResult.PageMetrics!;

        // Frames per second is read as a nullable float and every other metric as a nullable
        // double, so each target can hold an absent value.
        destination.AverageFramesPerSecond = MappingValueExtractor.Get<float?>(metrics, "web-browser.results.page.metrics.average-frames-per-second.float");
        destination.CumulativeLayoutShift = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.cumulative-layout-shift.float");
        destination.DocumentCompleteTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.doc-complete.ms");
        destination.DomContentLoadedEventTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.dom-content-loaded.ms");
        destination.DomInteractiveTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.dom-interactive.ms");
        destination.DomTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.dom-time.ms");
        destination.FirstContentfulPaintTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.first-contentful-paint.ms");
        destination.FirstPaintTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.first-paint.ms");
        destination.LargestContentfulPaintTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.largest-contentful-paint.ms");
        destination.TimeToInteractiveMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.time-to-interactive.ms");
        destination.TotalBlockingTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.total-blocking-time.ms");
        destination.VisuallyCompleteTimeMSec = MappingValueExtractor.Get<double?>(metrics, "web-browser.results.page.metrics.visually-complete.ms");
        // Script errors come from the page metrics dictionary, not from OtherData.
        destination.ScriptErrors = _scriptErrorsConverter.Convert(metrics);
    }

    private void ValidateStepResults(IStepResults stepResults)
    {
        ArgumentNullException.ThrowIfNull(stepResults, nameof(stepResults));
        ArgumentNullException.ThrowIfNull(stepResults.PageResult, nameof(stepResults.PageResult));
        ArgumentNullException.ThrowIfNull(stepResults.PageResult.PageMetrics, nameof(stepResults.PageResult.PageMetrics));
        // OtherData is required even though this mapper reads nothing from it, so a step without
        // it is rejected here.
        ArgumentNullException.ThrowIfNull(stepResults.OtherData, nameof(stepResults.OtherData));
    }
}
