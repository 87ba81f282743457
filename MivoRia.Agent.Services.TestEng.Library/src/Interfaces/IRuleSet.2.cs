using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Defines interfaces used to access rules from a policy file
    /// </summary>
    internal interface IRuleSet
    {
        /// <summary>
        /// Returns every follow-up monitor type whose rule matches the error key; there can be more
        /// than one.
        /// </summary>
        IList<AvailableMonitorTypeFlags> Evaluate(string errorDataKey);

        /// <summary>
        /// Returns the error category that the rules give for the error key.
        /// </summary>
        ErrorType GetErrorType(string errorDataKey);

    }
}
