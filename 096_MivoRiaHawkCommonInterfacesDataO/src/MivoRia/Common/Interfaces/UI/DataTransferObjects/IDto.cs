/*
 * Base contract for UI transfer objects: a read-only 64-bit Id.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IDto
    {
        long Id { get; }
    }
}
