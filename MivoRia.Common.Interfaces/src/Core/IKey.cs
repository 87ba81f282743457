/*
 * Exposes an object's key, typed as object.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IKey
    {
        object Key { get; }
    }
}
