/*
 * Maps a source object to a new destination, or into an existing one.
 */
namespace MivoRia.Agent.Foundation.Mapping.Interfaces;

public interface IMapper<TSource, TDestination>
    where TSource : class
    where TDestination : class
{
    TDestination Map(TSource source);
    void MapInto(TSource source, TDestination destination);
}
