/*
 * Extends ISessionPolicy with a CtmTimeout in Seconds and a SetOption method taking a name, an
 * object value and an optional SafeRegex that defaults to null.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestSessionPolicy : ISessionPolicy
    {
        Seconds CtmTimeout { get; }

        void SetOption(string optionName, object optionValue, MivoRia.Common.Shared.SafeRegex.Regex regEx = null);
    }
}
