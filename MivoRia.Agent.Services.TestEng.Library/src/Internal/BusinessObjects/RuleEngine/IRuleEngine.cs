/*
 * Defines the error categories that rule sets report and a factory that builds a rule set for one
 * primary monitor type.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine {
    public enum ErrorType {
        /// <summary>
        /// None is listed first, so it is the zero and default value of ErrorType.
        /// </summary>
        None,
        Dns,
        Connect,
        Ssl,
        ResponseFailure,
        Timeout
    }

    internal interface IDebugOnErrorRuleSetFactory {

        IRuleSet Create(AvailableMonitorTypeFlags testMonitorType);
    }
}
