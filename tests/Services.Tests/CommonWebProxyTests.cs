using System.ComponentModel;
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy;
using Xunit;

namespace Services.Tests;

/// <summary>
/// CommonWebProxy (MivoRia.Agent.Services.MicroserviceProcess) with a PAC-only proxy configuration.
/// </summary>
public class CommonWebProxyTests
{
    /// <summary>
    /// A policy in which only PAC is enabled: no fixed proxy table, no WPAD and an empty bypass
    /// list.
    /// </summary>
    private sealed class PacOnlyPolicy : IProxyConfigPolicy, INotifyPropertyChanged
    {
        public List<string> BypassList { get; } = new();
        public bool BypassLocal => false;
        public string Domain => null;
        public IReadOnlyDictionary<ProxyProtocolType, Uri> FixedProxyTable { get; } = new Dictionary<ProxyProtocolType, Uri>();
        public Uri PacUrl { get; } = new Uri("http://config.test/proxy.pac");
        public string Password => null;
        public bool UseFixed => false;
        public bool UsePac => true;
        public bool UseProxy => true;
        public string Username => null;
        public bool UseWpad => false;
        /// <summary>
        /// The values never change, so subscribers are never kept.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }

    private sealed class TimingOutPacProcessor : IPacProcessor
    {
        /// <summary>
        /// Stands in for a PAC helper that never answers.
        /// </summary>
        public Uri GetProxy(Uri destination, Uri pacUrl) => throw new TimeoutException("PAC helper did not answer");
    }

    [Fact]
    public void GetProxy_WhenThePacHelperTimesOutAndNoFixedProxyIsSet_GoesDirect()
    {
        var proxy = new CommonWebProxy(new PacOnlyPolicy(), new TimingOutPacProcessor());

        // A null proxy means a direct connection; the helper's timeout does not reach the caller.
        Assert.Null(proxy.GetProxy(new Uri("http://site.test/page")));
    }
}
