/*
 * Converts a single value; contravariant in source, covariant in result type.
 */
namespace MivoRia.Agent.Foundation.Mapping.Interfaces;

public interface IValueConverter<in TSource, out TDestination>
{
    TDestination Convert(TSource source);
}
