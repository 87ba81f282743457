using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using Xunit;

namespace Services.Tests;

/// <summary>
/// CoreServersUrlFormatter (MivoRia.Agent.Services.MicroserviceProcess, internal: created through its public
/// interface's assembly).
/// </summary>
public class CoreServersUrlFormatterTests
{
    /// <summary>
    /// The type is internal, so it is created through reflection; throwOnError true makes a renamed
    /// type fail here.
    /// </summary>
    private static ICoreServersUrlFormatter Formatter() =>
        (ICoreServersUrlFormatter)Activator.CreateInstance(typeof(ICoreServersUrlFormatter).Assembly.GetType(
            "MivoRia.Agent.Services.MicroserviceProcess.Internal.Support.CoreServersUrlFormatter", true), nonPublic: true);

    [Fact]
    public void MakeEndpointBaseUrl_UpperCaseIPv6WithoutPort_KeepsTheDefaultPort()
    {
        var url = Formatter().MakeEndpointBaseUrl("FD00::1", "/hawklogserver/sn.ashx");

        // The IPv6 host comes back lower case and in brackets, and with no port the http default
        // applies.
        Assert.Equal(new Uri("http://[fd00::1]/hawklogserver/sn.ashx"), url);
    }
}
