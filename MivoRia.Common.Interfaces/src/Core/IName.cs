/*
 * Exposes a read-only string Name for implementing objects.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IName
    {
        string Name { get; }
    }
}
