namespace MivoRia.Agent.Foundation.IPC;

/// <summary>
/// The single well-known endpoint for a local-domain-socket control server.
/// </summary>
public sealed record LocalDomainSocketEndpoint(string Name)
{
    /// <summary>
    /// Gets the well-known endpoint for a service's control socket.
    /// </summary>
    /// <param name="serviceName">The name of the service that owns the socket.</param>
    /// <returns>The well-known endpoint for <paramref name="serviceName"/>.</returns>
    public static LocalDomainSocketEndpoint ForService(string serviceName) =>
        new($"/run/mivoria/{serviceName}-ctl.sock");
}
