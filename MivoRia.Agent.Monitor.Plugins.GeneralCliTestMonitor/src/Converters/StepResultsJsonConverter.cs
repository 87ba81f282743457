#nullable enable
using System;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Deserializes T to a new instance of <see cref="IGmStepResults"/>.
/// </summary>
internal class StepResultsJsonConverter : CustomCreationConverter<IGmStepResults>
{
    /// <summary>
    /// An instance of a step results factory.
    /// </summary>
    private readonly IStepResultsFactory _stepResultsFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="StepResultsJsonConverter"/> class.
    /// </summary>
    /// <param name="stepResultsFactory">An instance of a step results factory.</param>
    public StepResultsJsonConverter(
        IStepResultsFactory stepResultsFactory)
    {
        // The factory is stored as given, with no null check.
        _stepResultsFactory = stepResultsFactory;
    }

    /// <inheritdoc />
    public override IGmStepResults Create(Type objectType)
    {
        // Integrity check that ensures the object type value is the same as what was expected:
        if (!objectType.Equals(typeof(IGmStepResults)))
        {
            // This only fires when the converter is applied to a type other than IGmStepResults,
            // which signals a registration error.
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! Object type passed '{objectType}' is " +
                $"different than the expected type '{nameof(IGmStepResults)}'.");
        }

        // The returned object is populated by the base converter from the JSON, so the factory
        // should return an unpopulated instance.
        return _stepResultsFactory.Create();
    }
}
