/*
 * Builds a browser monitor result model from monitor test results. The OtherData dictionary is
 * converted into string global variables, and each step goes through the injected step mapper,
 * which stamps the step with its position in the list. Browser version, trace id and certificate
 * fields are then read from OtherData by fixed keys. Map creates a new model and hands it to
 * MapInto, so both entry points fill the same fields in the same order.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

internal class BrowserMonitorTestResultsMapper : IMapper<IMonitorTestResults, BrowserMonitorTestResultsModel>
{
    private readonly IMapper<IStepResults, BrowserStepResultsModel> _browserStepResultsMapper;
    private readonly IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, string>> _globalVariableDictionaryConverter;

    public BrowserMonitorTestResultsMapper(IMapper<IStepResults, BrowserStepResultsModel> browserStepResultsMapper,
        IValueConverter<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, string>> globalVariableDictionaryConverter)
    {
        ArgumentNullException.ThrowIfNull(browserStepResultsMapper, nameof(browserStepResultsMapper));
        ArgumentNullException.ThrowIfNull(globalVariableDictionaryConverter, nameof(globalVariableDictionaryConverter));

        _browserStepResultsMapper = browserStepResultsMapper;
        _globalVariableDictionaryConverter = globalVariableDictionaryConverter;
    }

    public BrowserMonitorTestResultsModel Map(IMonitorTestResults source)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));
        BrowserMonitorTestResultsModel result = new BrowserMonitorTestResultsModel();

        MapInto(source, result);

        return result;
    }

    public void MapInto(IMonitorTestResults source, BrowserMonitorTestResultsModel destination)
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));
        ArgumentNullException.ThrowIfNull(destination, nameof(destination));

        // Global variables come from the same OtherData dictionary that the later keys are read
        // from, and they are converted before the null check below.
        destination.GlobalVariables = _globalVariableDictionaryConverter.Convert(source.OtherData);
        // A null StepResults list yields an empty list rather than null, so consumers can
        // enumerate StepResults without checking.
        destination.StepResults = source.StepResults?
            .Select((step, index) =>
            {
                BrowserStepResultsModel model = _browserStepResultsMapper.Map(step);
                // StepIndex is overwritten with the zero-based position in the source list, so the
                // third step gets 2 whatever the step mapper set.
                model.StepIndex = index;
                return model;
            })
            .ToList() ?? [];

        // Without OtherData, BrowserVersion, OtelTraceId and SslCertificateInfo are not assigned
        // and keep the destination's existing values, which are defaults for a model created by
        // Map.
        if (source.OtherData is null) return;
        destination.BrowserVersion = MappingValueExtractor.Get<string>(source.OtherData, "results.web-browser.specific-browser-version");

        destination.OtelTraceId = MappingValueExtractor.Get<string>(source.OtherData, "results.otel-trace-id");

        DateTime? expireDate = MappingValueExtractor.Get<DateTime?>(source.OtherData, "results.certificate-expire-date");
        string? issuer = MappingValueExtractor.Get<string?>(source.OtherData, "results.certificate-issuer");

        // Certificate info is created when either value is present. For example, an issuer with no
        // expiry date gives ValidToUtc null. When both are absent, SslCertificateInfo is left
        // untouched.
        if (expireDate.HasValue || issuer is not null)
        {
            destination.SslCertificateInfo = new SslCertificateInfoModel
            {
                Issuer = issuer,
                ValidToUtc = expireDate
            };
        }
    }
}
