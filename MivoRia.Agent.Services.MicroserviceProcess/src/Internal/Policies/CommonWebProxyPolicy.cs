/*
 * Supplies the web proxy policy's time limit for matching bypass-list regular expressions,
 * starting at three seconds from the nested Default. The constructor only passes the system policy
 * and dictionary to the base Policy.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;

internal class CommonWebProxyPolicy : Policy, IWebProxyPolicy
{
    private static class Default
    {
        public static readonly Seconds BypassListRegexTimeout = new Seconds(3);
    }

    public Seconds BypassListRegexTimeout { get; private set; } = Default.BypassListRegexTimeout;

    public CommonWebProxyPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
        : base(systemPolicy, policyDictionary) { }
}
