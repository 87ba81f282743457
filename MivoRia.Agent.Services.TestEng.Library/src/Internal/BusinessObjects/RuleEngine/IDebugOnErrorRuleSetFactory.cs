using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    /// <summary>
    /// Defines Interface for RuleSetFactory.
    /// </summary>
    internal interface IDebugOnErrorRuleSetFactory
    {
        /// <summary>
        /// Gives IRuleSet based on testMonitorType.
        /// </summary>
        /// <param name="testMonitorType"></param>
        /// <returns></returns>
        IRuleSet Create(AvailableMonitorTypeFlags testMonitorType);
    }
}
