/*
 * Holds one debug-on-error rule: an error data key, the ErrorType it is classed as, and the child
 * monitor type paired with it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;

/// <summary>
/// Equals and GetHashCode are not overridden, so a HashSet of Rule compares by reference and keeps
/// two rules with identical values as separate entries.
/// </summary>
public class Rule
{
    public string ErrorDataKey { get; private set; }
    public ErrorType ErrorType { get; private set; }
    public AvailableMonitorTypeFlags ChildMonitorType { get; private set; }

    public Rule(string errorDataKey, ErrorType errorType, AvailableMonitorTypeFlags childMonitorType)
    {
        ErrorDataKey = errorDataKey;
        ErrorType = errorType;
        ChildMonitorType = childMonitorType;
    }
}
