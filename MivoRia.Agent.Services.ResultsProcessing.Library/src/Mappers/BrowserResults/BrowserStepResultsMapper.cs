/*
 * Maps one step's results into a browser step model. It combines the page result from the injected
 * page mapper, waterfall requests filtered out of the step's metric list, and the name, runtime,
 * error code and error message read from OtherData. Map creates the model and defers to MapInto.
 * The page mapper is called before any OtherData read, so any validation it performs on the step
 * happens first.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

internal class BrowserStepResultsMapper : IMapper<IStepResults, BrowserStepResultsModel>
{
    private readonly IMapper<IStepResults, BrowserPageResultModel> _browserPageResultsMapper;
    private readonly IMapper<IMetricItem, WaterfallRequestResultModel> _waterfallMetricsMapper;

    public BrowserStepResultsMapper(IMapper<IStepResults, BrowserPageResultModel> browserPageResultsMapper, IMapper<IMetricItem, WaterfallRequestResultModel> waterfallMetricsMapper)
    {
        ArgumentNullException.ThrowIfNull(browserPageResultsMapper, nameof(browserPageResultsMapper));
        ArgumentNullException.ThrowIfNull(waterfallMetricsMapper, nameof(waterfallMetricsMapper));

        _browserPageResultsMapper = browserPageResultsMapper;
        _waterfallMetricsMapper = waterfallMetricsMapper;
    }

    public BrowserStepResultsModel Map(IStepResults source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        BrowserStepResultsModel result = new BrowserStepResultsModel();
        MapInto(source, result);

        return result;
    }

    public void MapInto(IStepResults source, BrowserStepResultsModel destination)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));
        ArgumentNullException.ThrowIfNull(destination, nameof(destination));

        destination.PageResult = _browserPageResultsMapper.Map(source);
        destination.WaterfallRequestResults = MapWaterfallRequests(source.Metrics);

        destination.Name = MappingValueExtractor.Get<string>(source.OtherData, "common.results.tx.step-name");
        destination.ActualRuntime = MappingValueExtractor.Get<DateTime?>(source.OtherData, "common.results.metrics.step-actual-runtime.epoch-seconds");
        destination.ErrorCode = MappingValueExtractor.Get<string>(source.OtherData, "common.results.error-code");
        // The error message prefers the transaction error details and falls back to the error code
        // value, so ErrorCode and ErrorMessage can end up holding the same text.
        destination.ErrorMessage = MapStepErrorMessage(source);
    }

    private string? MapStepErrorMessage(IStepResults? source)
    {
        // This null guard lets the method return null instead of throwing when OtherData is
        // missing.
        if (source?.OtherData is null) return null;

        if (MappingValueExtractor.TryGet(source.OtherData, "common.results.tx.error-details", out string? txDetails)) return txDetails;
        if (MappingValueExtractor.TryGet(source.OtherData, "common.results.error-code", out string? legacyDetails)) return legacyDetails;

        return null;
    }

    private IReadOnlyList<WaterfallRequestResultModel> MapWaterfallRequests(IReadOnlyList<IMetricItem>? metrics)
    {
        // A null or empty metric list yields an empty array rather than null.
        if (metrics == null || metrics.Count == 0) return Array.Empty<WaterfallRequestResultModel>();

        List<WaterfallRequestResultModel> results = new List<WaterfallRequestResultModel>(metrics.Count);

        for (int i = 0; i < metrics.Count; i++)
        {
            // Metrics that lack a waterfall URL are skipped, so the result can be shorter than the
            // input.
            if (!IsWaterfallMetric(metrics[i])) continue;

            WaterfallRequestResultModel destination = _waterfallMetricsMapper.Map(metrics[i]);
            // WaterfallIndex is the position in the full metric list, not among the kept entries.
            // If only metrics 0 and 2 are waterfall entries, the stored indexes are 0 and 2.
            destination.WaterfallIndex = (ushort)i;
            results.Add(destination);
        }

        return results;
    }

    /// <summary>
    /// A metric counts only when its data holds the URL key in a form readable as a Uri. The parsed
    /// value itself is discarded.
    /// </summary>
    private bool IsWaterfallMetric(IMetricItem? metric)
    {
        // URL is used as waterfall marker.
        return metric?.MetricData is not null &&
               MappingValueExtractor.TryGet(metric.MetricData, "common.results.waterfall.url", out Uri url);
    }
}
