/*
 * Classifies outgoing core server requests by matching each endpoint's path, and sometimes its
 * query string, against paths configured in three policy objects, yielding an operation name, a
 * server family and an optional monitor set. Identify runs IdentifyRequest on every non-null
 * endpoint and then demands that all results agree on operation and family before it marks the
 * context identified. IdentifyRequest walks a fixed chain of path checks where the first match
 * wins, and the query-string helpers parse monitor set ids into a three-state MonitorSetMetadata.
 * ResolveMonitorSet attaches a monitor set only when every endpoint carries the same valid one.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal class CoreServerRequestIdentifier : ICoreServerRequestIdentifier
{
    /// <summary>
    /// Operation names reported in the context; several paths share one name, such as the capture,
    /// data center, logger and scheduler health checks all mapping to HealthCheck.
    /// </summary>
    private const string TestsRequest = "Tests request";
    private const string DynamicConfigurationRequest = "Node configuration request";
    private const string TestAcknowledgement = "Test acknowledgement";
    private const string ResultUpload = "Result upload";
    private const string CaptureDataUpload = "Data upload";
    private const string HealthCheck = "Health check";
    private const string FeederRequest = "Feeder request";

    private readonly ICoreServersPolicy2 _coreServersPolicy;
    private readonly ITestsSubscriptionWorkerPolicy _testsPolicy;
    private readonly IAcknowledgeTestRunWorkerPolicy _acknowledgementPolicy;

    public CoreServerRequestIdentifier(
        ICoreServersPolicy2 coreServersPolicy,
        ITestsSubscriptionWorkerPolicy testsPolicy,
        IAcknowledgeTestRunWorkerPolicy acknowledgementPolicy)
    {
        _coreServersPolicy = coreServersPolicy ?? throw new ArgumentNullException(nameof(coreServersPolicy));
        _testsPolicy = testsPolicy ?? throw new ArgumentNullException(nameof(testsPolicy));
        _acknowledgementPolicy = acknowledgementPolicy ?? throw new ArgumentNullException(nameof(acknowledgementPolicy));
    }

    public CoreServerRequestContext Identify(
        IEnumerable<Uri> endpoints,
        UniqueMessageId requestId,
        MicroserviceAddress replyAddress)
    {
        // A null sequence and null entries are both dropped, so an all-null or null input reaches
        // the empty-list branch below rather than throwing.
        var realEndpoints = endpoints?
                                .Where(endpoint => endpoint != null)
                                .ToList() ?? [];

        var requestMetadataList = realEndpoints
            .Select(IdentifyRequest)
            .ToArray();

        // An empty list, any unmatched endpoint, or endpoints that disagree on operation or family
        // all give an unidentified context. FamilyOnly results count as unknown here, so a tests
        // query path without the expected action lands in this branch.
        if (requestMetadataList.Length == 0 ||
            requestMetadataList.Any(request => !request.IsKnown) ||
            requestMetadataList.Any(request =>
                request.OperationName != requestMetadataList[0].OperationName ||
                request.ServerFamily != requestMetadataList[0].ServerFamily))
        {
            return new CoreServerRequestContext(
                operationName: null,
                serverFamily: requestMetadataList.Length > 0 && requestMetadataList.All(request => request.ServerFamily == requestMetadataList[0].ServerFamily)
                    ? requestMetadataList[0].ServerFamily
                    : default,
                messageId: requestId,
                replyAddress: replyAddress);
        }

        var request = requestMetadataList[0];
        // Only reached when all entries share operation and family, so the first entry stands for
        // all of them; the monitor set may still come back null.
        var monitorSet = ResolveMonitorSet(requestMetadataList);
        return new CoreServerRequestContext(
            operationName: request.OperationName,
            serverFamily: request.ServerFamily,
            messageId: requestId,
            replyAddress: replyAddress,
            monitorSet: monitorSet,
            isIdentified: true);
    }

    private CoreRequestMetadata IdentifyRequest(Uri endpoint)
    {
        // Slashes are trimmed at both ends and PathsEqual trims the configured path the same way,
        // so "/results/" and "results" compare equal.
        var requestPath = endpoint.AbsolutePath.Trim('/');

        if (PathsEqual(requestPath, _coreServersPolicy.CaptureDataUploadEndpointPath))
            return Known(CaptureDataUpload, _coreServersPolicy.CaptureDataUploadEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.CaptureServerHealthCheckEndpointPath))
            return Known(HealthCheck, _coreServersPolicy.CaptureServerHealthCheckEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.DataCenterCaptureDataUploadEndpointPath))
        {
            return Known(
                CaptureDataUpload,
                _coreServersPolicy.DataCenterCaptureDataUploadEndpointServerFamily);
        }

        if (PathsEqual(requestPath, _coreServersPolicy.DataCenterCaptureServerHealthCheckEndpointPath))
        {
            return Known(
                HealthCheck,
                _coreServersPolicy.DataCenterCaptureServerHealthCheckEndpointServerFamily);
        }

        // The legacy-parameter check must come before the plain results-path check below, which
        // would otherwise match first and drop the monitor set.
        if (PathsEqual(requestPath, _coreServersPolicy.ScheduledTestResultsEndpointPath) &&
            HasQueryParameter(endpoint, _testsPolicy.QueryParameterMonitorSetIdLegacyBackbone))
        {
            return Known(
                ResultUpload,
                _coreServersPolicy.ScheduledTestResultsEndpointServerFamily,
                ParseMonitorSetFromQueryParameter(endpoint, _testsPolicy.QueryParameterMonitorSetIdLegacyBackbone));
        }

        if (PathsEqual(requestPath, _coreServersPolicy.ScheduledTestResultsEndpointPath))
            return Known(ResultUpload, _coreServersPolicy.ScheduledTestResultsEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.LoggerHealthCheckEndpointPath))
            return Known(HealthCheck, _coreServersPolicy.LoggerHealthCheckEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.DynamicConfigEndpointPath))
            return Known(DynamicConfigurationRequest, _coreServersPolicy.DynamicConfigEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.SchedulerHealthCheckEndpointPath))
            return Known(HealthCheck, _coreServersPolicy.SchedulerHealthCheckEndpointServerFamily);

        // Tests query and acknowledgement paths count as known only with the matching action
        // parameter; without it they fall through to the FamilyOnly checks near the end of the
        // chain.
        if (PathsEqual(requestPath, _coreServersPolicy.TestsQueryEndpointPath) &&
            HasQueryAction(endpoint, _testsPolicy.QueryParameterAction, _testsPolicy.QueryParameterActionValueRequestTests))
        {
            return Known(
                TestsRequest,
                _coreServersPolicy.TestsQueryEndpointServerFamily,
                ParseTestsMonitorSet(endpoint, _testsPolicy.QueryParameterMonitorSetId));
        }

        if (PathsEqual(requestPath, _coreServersPolicy.TestsAckEndpointPath) &&
            HasQueryAction(endpoint, _acknowledgementPolicy.QueryParameterAction, _acknowledgementPolicy.QueryParameterActionValueAckTestRunResponse))
        {
            return Known(
                TestAcknowledgement,
                _coreServersPolicy.TestsAckEndpointServerFamily,
                ParseAcknowledgementMonitorSet(endpoint, _acknowledgementPolicy.QueryParameterMonitorSetId));
        }

        if (PathsEqual(requestPath, _coreServersPolicy.FeederEndpointPath))
            return Known(FeederRequest, _coreServersPolicy.FeederEndpointServerFamily);

        // Fallbacks for the tests paths when the action did not match: the family is recorded but
        // the request stays unknown, which makes Identify report it as unidentified.
        if (PathsEqual(requestPath, _coreServersPolicy.TestsQueryEndpointPath))
            return FamilyOnly(_coreServersPolicy.TestsQueryEndpointServerFamily);

        if (PathsEqual(requestPath, _coreServersPolicy.TestsAckEndpointPath))
            return FamilyOnly(_coreServersPolicy.TestsAckEndpointServerFamily);

        return CoreRequestMetadata.Unknown;
    }

    /// <summary>
    /// Returns null if any entry has no monitor set parameter or a malformed one, including Known
    /// results built without metadata, whose default value has HasParameter false. Otherwise every
    /// entry must carry the first entry's set.
    /// </summary>
    private static MonitorSetId? ResolveMonitorSet(IReadOnlyList<CoreRequestMetadata> requestMetadataList)
    {
        if (requestMetadataList.Any(request => request.MonitorSetMetadata.IsMalformed || !request.MonitorSetMetadata.HasParameter))
            return null;

        // The null-forgiving access holds because the check above leaves only entries built
        // through the single-argument MonitorSetMetadata constructor, which always sets a value.
        var firstMonitorSet = requestMetadataList[0].MonitorSetMetadata.MonitorSet!.Value;
        if (!requestMetadataList.All(request => request.MonitorSetMetadata.MonitorSet!.Value == firstMonitorSet))
            return null;

        return firstMonitorSet;
    }

    private static bool PathsEqual(string requestPath, string configuredPath)
    {
        // A blank configured path never matches, so an unset endpoint path in the policy switches
        // off that branch of IdentifyRequest.
        if (string.IsNullOrWhiteSpace(configuredPath))
            return false;

        return string.Equals(requestPath, configuredPath.Trim('/'), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each value must look like "scheduler-number", both parts unsigned digits only under
    /// NumberStyles.None; only the byte before the dash becomes the MonitorSetId. For example
    /// "3-1200" gives set 3, while "3", "-3-1" or "300-1" are malformed. Repeated values must all
    /// name the same set.
    /// </summary>
    private static MonitorSetMetadata ParseTestsMonitorSet(Uri endpoint, string parameterName)
    {
        var values = GetQueryParameterValues(endpoint, parameterName);
        if (values.Count == 0)
            return MonitorSetMetadata.Missing;

        MonitorSetId? monitorSet = null;
        foreach (var value in values)
        {
            var parts = value.Split('-');
            if (parts.Length != 2 ||
                !byte.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var scheduler) ||
                !uint.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out _))
            {
                return MonitorSetMetadata.Malformed;
            }

            var currentMonitorSet = new MonitorSetId(scheduler);
            // A value equal to MonitorSetId.Invalid, or one differing from an earlier value, marks
            // the whole parameter malformed; "3-1&…=4-1" fails on the second value.
            if (currentMonitorSet == MonitorSetId.Invalid ||
                monitorSet is not null && monitorSet.Value != currentMonitorSet)
            {
                return MonitorSetMetadata.Malformed;
            }

            monitorSet = currentMonitorSet;
        }

        // The loop ran at least once and each pass either returned or assigned, so monitorSet is
        // set here.
        return new MonitorSetMetadata(monitorSet!.Value);
    }

    /// <summary>
    /// Each value must be a bare byte in digits only; "7" gives set 7, while "256", " 7" or "" are
    /// malformed. All repeated values must agree.
    /// </summary>
    private static MonitorSetMetadata ParseMonitorSetFromQueryParameter(Uri endpoint, string parameterName)
    {
        var values = GetQueryParameterValues(endpoint, parameterName);
        if (values.Count == 0)
            return MonitorSetMetadata.Missing;

        MonitorSetId? monitorSet = null;
        foreach (var value in values)
        {
            if (!byte.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var schedulerValue))
                return MonitorSetMetadata.Malformed;

            var currentMonitorSet = new MonitorSetId(schedulerValue);
            if (currentMonitorSet == MonitorSetId.Invalid ||
                monitorSet is not null && monitorSet.Value != currentMonitorSet)
            {
                return MonitorSetMetadata.Malformed;
            }

            monitorSet = currentMonitorSet;
        }

        return new MonitorSetMetadata(monitorSet!.Value);
    }

    /// <summary>
    /// Same parsing rules as ParseMonitorSetFromQueryParameter, applied to the acknowledgement
    /// policy's monitor set parameter.
    /// </summary>
    private static MonitorSetMetadata ParseAcknowledgementMonitorSet(Uri endpoint, string parameterName)
    {
        var values = GetQueryParameterValues(endpoint, parameterName);
        if (values.Count == 0)
            return MonitorSetMetadata.Missing;

        MonitorSetId? monitorSet = null;
        foreach (var value in values)
        {
            if (!byte.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var schedulerValue))
                return MonitorSetMetadata.Malformed;

            var currentMonitorSet = new MonitorSetId(schedulerValue);
            if (currentMonitorSet == MonitorSetId.Invalid ||
                monitorSet is not null && monitorSet.Value != currentMonitorSet)
            {
                return MonitorSetMetadata.Malformed;
            }

            monitorSet = currentMonitorSet;
        }

        return new MonitorSetMetadata(monitorSet!.Value);
    }

    /// <summary>
    /// Splits the query on '&amp;' and each pair on its first '=' only, URL-decodes names and
    /// values, and matches names case-insensitively. A bare name with no '=' yields an empty string
    /// value; "?ms=3&amp;MS=4&amp;ms" gives "3", "4" and "". A blank parameter name gives an empty
    /// list.
    /// </summary>
    private static IReadOnlyList<string> GetQueryParameterValues(Uri endpoint, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(parameterName))
            return [];

        var query = endpoint.Query.TrimStart('?');
        return query
            .Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .Where(parts => string.Equals(WebUtility.UrlDecode(parts[0]), parameterName, StringComparison.OrdinalIgnoreCase))
            .Select(parts => parts.Length == 2 ? WebUtility.UrlDecode(parts[1]) : string.Empty)
            .ToList();
    }

    private static bool HasQueryParameter(Uri endpoint, string queryParameter)
    {
        if (endpoint == null || string.IsNullOrWhiteSpace(queryParameter))
            return false;

        // Presence alone counts, so a parameter with an empty value still routes the results path
        // to the monitor set parsing branch, which then reports it malformed.
        return GetQueryParameterValues(endpoint, queryParameter).Count > 0;
    }

    /// <summary>
    /// True if any pair matches both name and value, case-insensitively after URL decoding; other
    /// pairs and repeated names are ignored. A blank name or value never matches.
    /// </summary>
    private static bool HasQueryAction(Uri endpoint, string actionName, string actionValue)
    {
        if (string.IsNullOrWhiteSpace(actionName) || string.IsNullOrWhiteSpace(actionValue))
            return false;

        var query = endpoint.Query.TrimStart('?');
        foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            var name = WebUtility.UrlDecode(parts[0]);
            var value = parts.Length == 2 ? WebUtility.UrlDecode(parts[1]) : string.Empty;

            if (string.Equals(name, actionName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(value, actionValue, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Without monitor set data the default struct applies, which reads as missing and keeps
    /// ResolveMonitorSet from attaching a set.
    /// </summary>
    private static CoreRequestMetadata Known(
        string operationName,
        CoreServerFamily serverFamily,
        MonitorSetMetadata monitorSetMetadata = default)
        => new(operationName, serverFamily, isKnown: true, monitorSetMetadata: monitorSetMetadata);

    /// <summary>
    /// Keeps the family for Identify's fallback branch while isKnown false stops the request being
    /// identified.
    /// </summary>
    private static CoreRequestMetadata FamilyOnly(CoreServerFamily serverFamily)
        => new(null, serverFamily, isKnown: false);

    /// <summary>
    /// Per-endpoint result of IdentifyRequest; Unknown carries a null operation and the default
    /// family.
    /// </summary>
    private readonly struct CoreRequestMetadata
    {
        internal static CoreRequestMetadata Unknown => new(null, default, isKnown: false);

        internal string OperationName { get; }

        internal CoreServerFamily ServerFamily { get; }

        internal bool IsKnown { get; }

        internal MonitorSetMetadata MonitorSetMetadata { get; }

        internal CoreRequestMetadata(
            string operationName,
            CoreServerFamily serverFamily,
            bool isKnown,
            MonitorSetMetadata monitorSetMetadata = default)
        {
            OperationName = operationName;
            ServerFamily = serverFamily;
            IsKnown = isKnown;
            MonitorSetMetadata = monitorSetMetadata;
        }
    }

    /// <summary>
    /// Three states: Missing (no parameter), Malformed (parameter present but unusable) and valid
    /// with a set. A default instance has the same field values as Missing.
    /// </summary>
    private readonly struct MonitorSetMetadata
    {
        internal static MonitorSetMetadata Missing => new(hasParameter: false, isMalformed: false, monitorSet: null);

        internal static MonitorSetMetadata Malformed => new(hasParameter: true, isMalformed: true, monitorSet: null);

        internal bool HasParameter { get; }

        internal bool IsMalformed { get; }

        internal MonitorSetId? MonitorSet { get; }

        internal MonitorSetMetadata(MonitorSetId monitorSet)
            : this(hasParameter: true, isMalformed: false, monitorSet: monitorSet)
        {
        }

        private MonitorSetMetadata(bool hasParameter, bool isMalformed, MonitorSetId? monitorSet)
        {
            HasParameter = hasParameter;
            IsMalformed = isMalformed;
            MonitorSet = monitorSet;
        }
    }
}
