using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The contract of core data attribute mapper
/// </summary>
internal interface ISyntheticNodeConfigurationDataMapper
{
    /// <summary>
    ///     Maps the data from dictionary to entity
    /// </summary>
    /// <param name="entityDictionary">The entity dictionary.</param>
    /// <returns>The instance of entity</returns>
    ISyntheticNodeConfigurationData MapData(IReadOnlyDictionary<int, object> entityDictionary);

    /// <summary>
    ///     Maps the data from entity to dictionary
    /// </summary>
    /// <param name="entity">The entity dictionary.</param>
    /// <returns>The instance of entity</returns>
    IReadOnlyDictionary<int, object> MapData(ISyntheticNodeConfigurationData entity);
}
