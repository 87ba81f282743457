namespace MivoRia.Agent.Foundation.Mapping.Interfaces;

/// <summary>
/// Generic mapper: converts a source object into a destination object.
/// </summary>
/// <typeparam name="TSource">Source type.</typeparam>
/// <typeparam name="TDestination">Destination type.</typeparam>
public interface IMapper<TSource, TDestination>
    where TSource : class
    where TDestination : class
{
    /// <summary>
    /// Maps the source to a new destination instance.
    /// </summary>
    /// <param name="source">Source instance. Must not be null.</param>
    /// <returns>New destination instance.</returns>
    TDestination Map(TSource source);

    /// <summary>
    /// Maps the source into an existing destination instance (in-place update).
    /// </summary>
    /// <param name="source">Source instance. Must not be null.</param>
    /// <param name="destination">Destination instance to update.</param>
    void MapInto(TSource source, TDestination destination);
}
