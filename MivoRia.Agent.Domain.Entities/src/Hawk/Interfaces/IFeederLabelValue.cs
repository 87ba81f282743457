/*
 * Exposes a get-only label value: an int id, a name and a version.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederLabelValue
    {
        int Id { get; }
        string Name { get; }
        byte Version { get; }
    }
}
