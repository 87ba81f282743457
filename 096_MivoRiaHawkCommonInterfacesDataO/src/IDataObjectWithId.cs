/*
 * Extends IDataObject with a read-only 64-bit ObjectId that identifies the object.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IDataObjectWithId : IDataObject
    {
        long ObjectId { get; }
    }
}
