namespace MivoRia.Agent.Serializer.Interfaces;

/// <summary>
///     The interface to define a factory to create dto entities
/// </summary>
public interface IDtoEntityFactory
{
    /// <summary>
    ///     Creates the dto entity that has type T
    /// </summary>
    /// <typeparam name="T">The type of dto entity to create</typeparam>
    /// <returns>An instance of dto entity</returns>
    T Create<T>();

    /// <summary>
    ///     Creates the dto entity
    /// </summary>
    /// <param name="entityType">Type of the entity.</param>
    /// <returns>An instance of dto entity</returns>
    object Create(Type entityType);
}
