/*
 * Implementers expose a read-only 64-bit change log identifier.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IDataObject
    {
        long ChangeLogId { get; }
    }
}
