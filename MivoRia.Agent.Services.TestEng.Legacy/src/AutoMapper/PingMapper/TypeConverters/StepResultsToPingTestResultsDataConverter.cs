using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.TypeConverters;

/// <summary>
/// Auto mapping converter implementation which produces <see cref="SyntheticNodePingTestResultsData"/> objects.
/// </summary>
internal class StepResultsToPingTestResultsDataConverter : ITypeConverter<IStepResults, SyntheticNodePingTestResultsData>
{
    /// <summary>
    /// Converts <paramref name="source"/> from one type into an equivalent
    /// <see cref="SyntheticNodePingTestResultsData"/> instance.
    /// </summary>
    /// <param name="source">Source to map from.</param>
    /// <param name="destination">Destination object that has been automatically mapped by
    /// AutoMapper. This typically only needs to be populated in special circumstances.</param>
    /// <param name="context">The context for this object mapping operation.</param>
    /// <returns>Returns the new <see cref="SyntheticNodePingTestResultsData"/> instance.</returns>
    public SyntheticNodePingTestResultsData Convert(IStepResults source, SyntheticNodePingTestResultsData destination, ResolutionContext context)
    {
        // verify we were passed a non-null destination
        if (destination == null)
        {
            // A null destination is handed straight back, so this converter never allocates one;
            // callers get null when none was supplied.
            return destination;
        }

        // map any error related response values
        if (source.OtherData.TryGetValue("common.results.error-details", out string failureState))
        {
            // Only overwrites the message when the key exists, so an error message already on the
            // destination is kept when the step reported none.
            destination.ErrorMessage = failureState;
        }

        // map the MultiTestNodeId, if requested
        if (source.OtherData.TryGetValue("test.common.multi-test-node-id", out object mtnId))
        {
            // The stored object is converted rather than cast so boxed numbers of other types or
            // numeric strings still yield an int; a value outside int range or non-numeric makes
            // this throw.
            int id = System.Convert.ToInt32(mtnId);
            // Zero and negative ids are treated as "not requested" and leave the destination id
            // unchanged.
            if (id > 0)
            {
                destination.SyntheticLocationDestinationId = id;
            }
        }

        return destination;
    }
}
