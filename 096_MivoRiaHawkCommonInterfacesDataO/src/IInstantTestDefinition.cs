/*
 * Exposes a read-only 16-bit SyntheticLocationId for an instant test definition.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IInstantTestDefinition
    {
        short SyntheticLocationId { get; }
    }
}
