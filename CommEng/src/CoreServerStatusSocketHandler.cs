/*
 * Answers the "server_status" local-socket command by reading every status snapshot from the
 * reader, mapping each into a JSON record, and writing the document to the caller's stream. The
 * whole response is serialized into a memory buffer before anything is copied out. As a result, a
 * serialization failure is logged and rethrown before any bytes reach the caller's stream.
 * Cancellation passes through without being logged. Health-check error texts are flattened to one
 * line and capped at 512 characters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Foundation.IPC;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Internal;

internal sealed class CoreServerStatusSocketHandler : ILocalDomainSocketRequestHandler
{
  private const int MaximumErrorLength = 512;

  /// <summary>
  /// Camel-case naming turns record properties such as ObservedAtUtc into "observedAtUtc" in the
  /// output.
  /// </summary>
  private static readonly JsonSerializerOptions SerializerOptions = new()
  {
    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
  };

  private readonly IAgentLogger _logger;
  private readonly ICoreServerOperationalStatusReader _reader;

  public CoreServerStatusSocketHandler(
    ICoreServerOperationalStatusReader reader,
    IAgentLoggerFactory loggerFactory)
  {
    ArgumentNullException.ThrowIfNull(reader);
    ArgumentNullException.ThrowIfNull(loggerFactory);

    _reader = reader;
    _logger = loggerFactory.CreateLogger<CoreServerStatusSocketHandler>();
  }

  public string Command => "server_status";

  public async Task HandleAsync(Stream stream, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(stream);

    try
    {
      DateTime observedAtUtc = DateTime.UtcNow;
      StatusResponse statusResponse = new StatusResponse(
        observedAtUtc,
        _reader.GetAllStatuses().Select(MapSnapshot).ToList());

      await using MemoryStream responseStream = new MemoryStream();
      await JsonSerializer.SerializeAsync(responseStream, statusResponse, SerializerOptions, cancellationToken);

      // Serialization leaves the position at the end, so it must be reset or CopyToAsync would
      // copy nothing.
      responseStream.Position = 0;
      await responseStream.CopyToAsync(stream, cancellationToken);
    }
    catch (OperationCanceledException)
    {
      // Rethrown without logging so a cancelled request is not reported as a serialization
      // failure; this catch must stay ahead of the general one.
      throw;
    }
    catch (Exception exception)
    {
      _logger.Error("Unable to serialize the Core server operational status response.", exception);
      throw;
    }
  }

  private static FamilyStatusResponse MapSnapshot(CoreServerOperationalStatusSnapshot snapshot)
  {
    // The family's text is lowercased with invariant culture, so the output does not vary with the
    // machine's locale.
    string family = snapshot.Family.ToString()
      .ToLowerInvariant();
    // The cast truncates fractional milliseconds, for example 1500.7 ms becomes 1500.
    long healthCheckFrequencyMilliseconds = (long)snapshot.HealthCheckFrequency.TotalMilliseconds;

    SelectionResponse? selection = snapshot.Selection == null
      ? null
      : new SelectionResponse(
        snapshot.Selection.PrimaryServer,
        snapshot.Selection.CurrentServer,
        snapshot.Selection.SelectedIndex,
        snapshot.Selection.IsUsingBackup,
        snapshot.Selection.ChangedAtUtc);

    // Sorting by absolute URI, ignoring case, gives a stable order; checks with no endpoint sort
    // as an empty string and so come first.
    IReadOnlyList<HealthResponse> healthChecks = snapshot.HealthChecks
      .OrderBy(
        check => check.RequestedEndpoint?.AbsoluteUri ?? string.Empty,
        StringComparer.OrdinalIgnoreCase)
      .Select(check => new HealthResponse(
        check.RequestedEndpoint,
        check.CheckedAtUtc,
        check.HttpStatusCode,
        SanitizeError(check.Error)))
      .ToList();

    return new FamilyStatusResponse(
      family,
      healthCheckFrequencyMilliseconds,
      selection,
      healthChecks);
  }

  private static string? SanitizeError(string? error)
  {
    if (error == null)
    {
      return null;
    }

    // Control characters such as CR, LF and tab become spaces, keeping the text on one line
    // without changing its length.
    string strippedError = new string(error
      .Select(character => char.IsControl(character) ? ' ' : character)
      .ToArray());

    if (strippedError.Length <= MaximumErrorLength)
    {
      return strippedError;
    }

    // If the character at index 511 is a high surrogate, the cut is made at 511 so a surrogate
    // pair is not split. For example, a 600-character error with a high surrogate at index 511
    // returns 511 characters.
    int maximumLength = char.IsHighSurrogate(strippedError[MaximumErrorLength - 1])
      ? MaximumErrorLength - 1
      : MaximumErrorLength;

    return strippedError.Substring(0, maximumLength);
  }

  private sealed record StatusResponse(
    DateTime ObservedAtUtc,
    IReadOnlyList<FamilyStatusResponse> Families);

  private sealed record FamilyStatusResponse(
    string Family,
    long HealthCheckFrequencyMilliseconds,
    SelectionResponse? Selection,
    IReadOnlyList<HealthResponse> HealthChecks);

  private sealed record SelectionResponse(
    string PrimaryServer,
    string CurrentServer,
    int SelectedIndex,
    bool IsUsingBackup,
    DateTime ChangedAtUtc);

  private sealed record HealthResponse(
    Uri? RequestedEndpoint,
    DateTime CheckedAtUtc,
    HttpStatusCode? HttpStatusCode,
    string? Error);
}
