/*
 * Keeps one immutable status snapshot per Core server family, holding the current server selection
 * and the latest health check for each endpoint. It also serves reads of one snapshot or of all
 * snapshots. Each write builds a new snapshot from the stored one and swaps it in with a
 * compare-and-retry loop, so concurrent writers to the same family do not overwrite each other.
 * Selection writes carry over the health checks, and health-check writes carry over the selection.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Net;

internal sealed class CoreServerOperationalStatusRegistry : ICoreServerOperationalStatusRegistry, ICoreServerOperationalStatusReader
{
	private readonly ConcurrentDictionary<CoreServerFamily, CoreServerOperationalStatusSnapshot> _entries = new();

	public bool TryGetStatus(CoreServerFamily family, out CoreServerOperationalStatusSnapshot? snapshot)
	{
		return this._entries.TryGetValue(family, out snapshot);
	}

	public IReadOnlyList<CoreServerOperationalStatusSnapshot> GetAllStatuses()
	{
		// The list is a copy taken at call time and sorted by family value, so the order is
		// stable.
		return new ReadOnlyCollection<CoreServerOperationalStatusSnapshot>(this._entries.Values.OrderBy(entry => entry.Family).ToList());
	}

	public void InitializeSelection(
		CoreServerFamily family,
		IReadOnlyList<string> servers,
		int selectedIndex,
		DateTime observedAtUtc,
		TimeSpan healthCheckFrequency)
	{
		ValidateSelection(family, servers, selectedIndex);
		// Unlike RecordSelection, this also sets the health check frequency.
		this.UpdateEntry(family, existing => new CoreServerOperationalStatusSnapshot(
			family,
			healthCheckFrequency,
			CreateSelection(servers, selectedIndex, observedAtUtc),
			existing?.HealthChecks ?? []));
	}

	public void RecordSelection(
		CoreServerFamily family,
		IReadOnlyList<string> servers,
		int selectedIndex,
		DateTime observedAtUtc)
	{
		ValidateSelection(family, servers, selectedIndex);
		this.UpdateEntry(family, existing => new CoreServerOperationalStatusSnapshot(
			family,
			existing?.HealthCheckFrequency ?? TimeSpan.Zero,
			CreateSelection(servers, selectedIndex, observedAtUtc),
			existing?.HealthChecks ?? []));
	}

	public void RecordHealthCheck(
		CoreServerFamily family,
		Uri requestedEndpoint,
		DateTime checkedAtUtc,
		HttpStatusCode? httpStatusCode,
		string? error,
		TimeSpan healthCheckFrequency)
	{
		if (family == CoreServerFamily.Unknown) throw new ArgumentException("Core server family is required.", nameof(family));
		ArgumentNullException.ThrowIfNull(requestedEndpoint);

		this.UpdateEntry(family, existing =>
		{
			// Any earlier check for the same endpoint (same absolute URI, ignoring case) is
			// dropped, so each endpoint keeps one latest entry at the end of the list.
			var checks = existing?.HealthChecks.Where((check) => !UriEquals(check.RequestedEndpoint, requestedEndpoint)).ToList() ?? [];
			checks.Add(new CoreServerHealthSnapshot(requestedEndpoint, checkedAtUtc, httpStatusCode, error));
			return new CoreServerOperationalStatusSnapshot(family, healthCheckFrequency, existing?.Selection, new ReadOnlyCollection<CoreServerHealthSnapshot>(checks));
		});
	}

	private void UpdateEntry(CoreServerFamily family, Func<CoreServerOperationalStatusSnapshot?, CoreServerOperationalStatusSnapshot> update)
	{
		while (true)
		{
			this._entries.TryGetValue(family, out var existing);
			var updated = update(existing);
			// TryAdd fails if another writer inserted first, and TryUpdate fails if the stored
			// snapshot no longer equals the one read. In either case the update function runs
			// again on fresh data, so it may run more than once per call.
			if (existing == null ? this._entries.TryAdd(family, updated) : this._entries.TryUpdate(family, updated, existing)) return;
		}
	}

	/// <summary>
	/// Stores the first server, the selected server and the index. For servers [a, b] and index 1,
	/// the snapshot holds a, b and 1.
	/// </summary>
	private static CoreServerSelectionSnapshot CreateSelection(IReadOnlyList<string> servers, int selectedIndex, DateTime observedAtUtc) => new(servers[0], servers[selectedIndex], selectedIndex, observedAtUtc);

	private static void ValidateSelection(CoreServerFamily family, IReadOnlyList<string> servers, int selectedIndex)
	{
		if (family == CoreServerFamily.Unknown) throw new ArgumentException("Core server family is required.", nameof(family));
		ArgumentNullException.ThrowIfNull(servers);
		if (servers.Count == 0) throw new ArgumentException("At least one server is required.", nameof(servers));
		if (selectedIndex < 0 || selectedIndex >= servers.Count) throw new ArgumentOutOfRangeException(nameof(selectedIndex));
	}

	private static bool UriEquals(Uri first, Uri second) => string.Equals(first.AbsoluteUri, second.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
}
