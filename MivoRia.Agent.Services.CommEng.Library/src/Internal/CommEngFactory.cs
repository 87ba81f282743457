/*
 * Builds ITestMonitorStats objects by resolving them from an Autofac lifetime scope. The four
 * values of a test run are passed as constructor parameters, so callers get a stats object without
 * knowing its concrete type.
 */
using Autofac;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;

using JetBrains.Annotations;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

/// <summary>
/// Create matches the monitor type and the Milliseconds arguments by type. It matches the two bool
/// flags by constructor parameter name, because two bools could not be told apart by type.
/// </summary>
[UsedImplicitly]
internal class CommEngFactory : ITestMonitorStatsFactory
{

    //  Constructors:
    #region Constructors/Destructors
    public CommEngFactory(ILifetimeScope scope)
    {
        // Create resolves from this same scope on every call, so each stats object belongs to this
        // scope.
        Scope = scope ;
    }
    #endregion Constructors/Destructors

    //  Properties:
    #region Private Properties
    private ILifetimeScope Scope { get; }
    #endregion

    //  Methods:
    #region Implementation of ITestMonitorStatsFactory

    ITestMonitorStats ITestMonitorStatsFactory.Create(AvailableMonitorType monitorType, bool hasError, bool hasPageError, Milliseconds totalTestTime) =>
        Scope.Resolve
        <
            ITestMonitorStats
        >
        (
            new TypedParameter
            (
                typeof(AvailableMonitorType), monitorType
            ),
            new NamedParameter
            (
                "hasError", hasError
            ),
            new NamedParameter
            (
                "hasPageError", hasPageError
            ),
            new TypedParameter
            (
                typeof(Milliseconds),
                totalTestTime
            )
        );
    #endregion
}
