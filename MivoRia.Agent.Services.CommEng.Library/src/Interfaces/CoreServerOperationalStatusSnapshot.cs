/*
 * Get-only status snapshots for core servers: one per server family, combining the health check
 * frequency, the current server selection and a list of individual health check results. Each
 * class only copies its constructor arguments into get-only properties, so there is no validation
 * and nulls pass through unchanged.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;
public sealed class CoreServerOperationalStatusSnapshot
{
    public CoreServerOperationalStatusSnapshot(
        CoreServerFamily family,
        TimeSpan healthCheckFrequency,
        CoreServerSelectionSnapshot selection,
        IReadOnlyList<CoreServerHealthSnapshot> healthChecks)
    {
        Family = family;
        HealthCheckFrequency = healthCheckFrequency;
        Selection = selection;
        HealthChecks = healthChecks;
    }

    public CoreServerFamily Family { get; }
    public TimeSpan HealthCheckFrequency { get; }
    public CoreServerSelectionSnapshot Selection { get; }
    public IReadOnlyList<CoreServerHealthSnapshot> HealthChecks { get; }
}

public sealed class CoreServerSelectionSnapshot
{
    public CoreServerSelectionSnapshot(string primaryServer, string currentServer, int selectedIndex, DateTime changedAtUtc)
    {
        PrimaryServer = primaryServer;
        CurrentServer = currentServer;
        SelectedIndex = selectedIndex;
        ChangedAtUtc = changedAtUtc;
    }

    public string PrimaryServer { get; }
    public string CurrentServer { get; }
    public int SelectedIndex { get; }
    /// <summary>
    /// Index 0 counts as the primary, and any positive index, such as 2, counts as a backup; a
    /// negative index also yields false.
    /// </summary>
    public bool IsUsingBackup => SelectedIndex > 0;
    public DateTime ChangedAtUtc { get; }
}

public sealed class CoreServerHealthSnapshot
{
    public CoreServerHealthSnapshot(Uri requestedEndpoint, DateTime checkedAtUtc, HttpStatusCode? httpStatusCode, string error)
    {
        RequestedEndpoint = requestedEndpoint;
        CheckedAtUtc = checkedAtUtc;
        HttpStatusCode = httpStatusCode;
        Error = error;
    }

    public Uri RequestedEndpoint { get; }
    public DateTime CheckedAtUtc { get; }
    /// <summary>
    /// Nullable, so a check can be recorded without any HTTP status code.
    /// </summary>
    public HttpStatusCode? HttpStatusCode { get; }
    public string Error { get; }
}
