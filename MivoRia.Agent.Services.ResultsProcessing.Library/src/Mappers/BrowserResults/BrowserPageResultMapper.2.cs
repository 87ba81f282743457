/*
 * Builds a browser page result model from step results by copying a fixed set of page metrics out
 * of the page-metric dictionary, one key per model property. Map creates a fresh model and passes
 * it to MapInto, so both entry points share the same validation and copying, and MapInto can also
 * refill a model the caller already owns. Validation runs before any read. A null step result,
 * page result, metric dictionary or other-data dictionary therefore throws ArgumentNullException
 * before the destination is touched.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

/// <summary>
/// Maps <see cref="IStepResults"/> to <see cref="BrowserPageResultModel"/>.
/// </summary>
internal class BrowserPageResultMapper : IMapper<IStepResults, BrowserPageResultModel>
{
    public BrowserPageResultModel Map(IStepResults source)
    {
        // MapInto validates again, but checking here first means bad input throws before a model
        // is allocated.
        ValidateStepResults(source);

        var destination = new BrowserPageResultModel();
        MapInto(source, destination);

        return destination;
    }

    public void MapInto(IStepResults source, BrowserPageResultModel destination)
    {
        ValidateStepResults(source);
        // The source is checked before the destination, so an invalid source is reported first
        // even when the destination is also null.
        ArgumentNullException.ThrowIfNull(destination);

        // Every property below is looked up in this one dictionary, and each target type is
        // nullable so the extracted value can carry absence.
        IReadOnlyDictionary<string, object> pageMetrics = source.PageResult.PageMetrics;
        // Frame rate is read as float while the other metrics are read as double, and each key's
        // suffix names its unit, either .float or .ms.
        destination.AverageFramesPerSecond = MappingValueExtractor.Get<float?>(pageMetrics, "web-browser.results.page.metrics.average-frames-per-second.float");
        destination.CumulativeLayoutShift = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.cumulative-layout-shift.float");
        destination.DocumentCompleteTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.doc-complete.ms");
        destination.DomContentLoadedEventTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.dom-content-loaded.ms");
        destination.DomInteractiveTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.dom-interactive.ms");
        destination.DomTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.dom-time.ms");
        destination.FirstContentfulPaintTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.first-contentful-paint.ms");
        destination.FirstPaintTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.first-paint.ms");
        destination.LargestContentfulPaintTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.largest-contentful-paint.ms");
        destination.TimeToInteractiveMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.time-to-interactive.ms");
        destination.TotalBlockingTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.total-blocking-time.ms");
        destination.VisuallyCompleteTimeMSec = MappingValueExtractor.Get<double?>(pageMetrics, "web-browser.results.page.metrics.visually-complete.ms");
    }

    /// <summary>
    /// Validates the input and throws an exception if the input contains any null-value objects that must exist in order to
    /// produce a valid result.
    /// </summary>
    /// <param name="stepResults">The input to validate.</param>
    private void ValidateStepResults(IStepResults stepResults)
    {
        ArgumentNullException.ThrowIfNull(stepResults);
        ArgumentNullException.ThrowIfNull(stepResults.PageResult);
        ArgumentNullException.ThrowIfNull(stepResults.PageResult.PageMetrics);
        // OtherData is never read by this mapper, yet a null value here still makes mapping fail.
        ArgumentNullException.ThrowIfNull(stepResults.OtherData);
    }
}
