using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

/// <summary>
/// Maps <see cref="IStepResults"/> to <see cref="BrowserStepResultsModel"/>.
/// </summary>
internal class BrowserStepResultsMapper : IMapper<IStepResults, BrowserStepResultsModel>
{
    private readonly IMapper<IStepResults, BrowserPageResultModel> _browserPageResultsMapper;
    private readonly IMapper<IMetricItem, WaterfallRequestResultModel> _waterfallMetricsMapper;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserStepResultsMapper"/> class.
    /// </summary>
    /// <param name="browserPageResultsMapper">A mapper used to map page results data.</param>
    /// <param name="waterfallMetricsMapper">A mapper that maps waterfall metrics.</param>
    public BrowserStepResultsMapper(IMapper<IStepResults, BrowserPageResultModel> browserPageResultsMapper, IMapper<IMetricItem, WaterfallRequestResultModel> waterfallMetricsMapper)
    {
        ArgumentNullException.ThrowIfNull(browserPageResultsMapper);
        ArgumentNullException.ThrowIfNull(waterfallMetricsMapper);

        _browserPageResultsMapper = browserPageResultsMapper;
        _waterfallMetricsMapper = waterfallMetricsMapper;
    }

    /// <inheritdoc/>
    public BrowserStepResultsModel Map(IStepResults source)
    {
        ArgumentNullException.ThrowIfNull(source);

        var destination = new BrowserStepResultsModel();
        MapInto(source, destination);

        return destination;
    }

    /// <inheritdoc/>
    public void MapInto(IStepResults source, BrowserStepResultsModel destination)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(destination);

        // The page mapper throws when page results or other data are null, so a step missing
        // either fails here before its waterfall is mapped.
        destination.PageResult = _browserPageResultsMapper.Map(source);
        destination.WaterfallRequestResults = MapWaterfallRequests(source.Metrics);
        destination.ErrorMessage = MapStepErrorMessage(source);
    }

    /// <summary>
    /// Maps the step error message from the supplied results.
    /// </summary>
    /// <param name="source">The step results.</param>
    /// <returns>The mapped error message, if present.</returns>
    private string? MapStepErrorMessage(IStepResults source)
    {
        // Returns null without throwing when OtherData is absent.
        if (source?.OtherData is null)
        {
            return null;
        }

        // Error details win over the error code; the code is used only when no details text can be
        // read.
        if (MappingValueExtractor.TryGet(source.OtherData, "common.results.tx.error-details", out string? errorDetailsText))
        {
            return errorDetailsText;
        }

        if (MappingValueExtractor.TryGet(source.OtherData, "common.results.error-code", out string? errorCode))
        {
            return errorCode;
        }

        return null;
    }

    /// <summary>
    /// Maps the waterfall request list.
    /// </summary>
    /// <param name="metrics">The results metrics.</param>
    /// <returns>The waterfall request results, if available.</returns>
    private IReadOnlyList<WaterfallRequestResultModel> MapWaterfallRequests(IReadOnlyList<IMetricItem>? metrics)
    {
        // A null or empty metric list gives an empty array rather than null, so consumers can
        // iterate without checking.
        if (metrics is not { Count: > 0 })
        {
            return Array.Empty<WaterfallRequestResultModel>();
        }

        // Capacity is the full metric count, an upper bound, since metrics without a waterfall URI
        // are skipped.
        var waterfallMetrics = new List<WaterfallRequestResultModel>(metrics.Count);
        for (int index = 0; index < metrics.Count; index++)
        {
            if (!IsWaterfallMetric(metrics[index]))
            {
                continue;
            }

            WaterfallRequestResultModel waterfallRequest = _waterfallMetricsMapper.Map(metrics[index]);
            // The index is the position in the original metric list, not in the filtered list, so
            // skipped metrics leave gaps; for example, metrics 0 and 2 with a URL and metric 1
            // without one give indexes 0 and 2.
            waterfallRequest.WaterfallIndex = (ushort)index;
            waterfallMetrics.Add(waterfallRequest);
        }

        return waterfallMetrics;
    }

    /// <summary>
    /// Determines whether the supplied metric contains waterfall data.
    /// </summary>
    /// <param name="metric">The metric to inspect.</param>
    /// <returns>True when the metric includes waterfall URI data; otherwise false.</returns>
    private bool IsWaterfallMetric(IMetricItem? metric)
    {
        // The same URL check is made again in the waterfall mapper, which throws when it fails, so
        // only metrics that pass here are handed to it.
        return metric?.MetricData is not null
                && MappingValueExtractor.TryGet(metric.MetricData, "common.results.waterfall.url", out Uri? _);
    }
}
