namespace MivoRia.Agent.Foundation.Mapping.Interfaces;

/// <summary>
/// Converts a single domain or infrastructure value into a single DTO or report field.
/// </summary>
/// <typeparam name="TSource">Source value type.</typeparam>
/// <typeparam name="TDestination">Destination value type.</typeparam>
public interface IValueConverter<in TSource, out TDestination>
{
    /// <summary>
    /// Converts the source value to the destination type.
    /// </summary>
    /// <param name="source">Source value.</param>
    /// <returns>Converted value.</returns>
    TDestination Convert(TSource source);
}
