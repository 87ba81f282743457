namespace MivoRia.Agent.Foundation.Object.Interfaces;

/// <summary>
/// Marks an entity interface whose members are exchanged with the core server.
/// </summary>
public interface ISerializable
{
}
