namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
///     The contract of core data mapper
/// </summary>
public interface ICoreDataMapper
{
    /// <summary>
    ///     Maps the data.
    /// </summary>
    /// <typeparam name="T">The type to create</typeparam>
    /// <param name="sourceData">The source data.</param>
    /// <returns>The instance of the object type that is deserialize from source data</returns>
    T MapData<T>(IReadOnlyDictionary<int, object> sourceData);

    /// <summary>
    ///     Maps the data.
    /// </summary>
    /// <typeparam name="T">The type to create</typeparam>
    /// <param name="data">The data.</param>
    /// <returns>The read only dictionary of the data</returns>
    IReadOnlyDictionary<int, object> MapData<T>(T data);
}
