/*
 * Looks up by error data key both the monitor types to run and the ErrorType category that the key
 * belongs to.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    internal interface IRuleSet {

        IList<AvailableMonitorTypeFlags> Evaluate(string errorDataKey);

        ErrorType GetErrorType(string errorDataKey);
    }
}
