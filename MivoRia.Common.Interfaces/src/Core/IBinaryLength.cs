/*
 * Exposes a binary length, as an int, for implementing objects.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IBinaryLength
    {
        int BinaryLength { get; }
    }
}
