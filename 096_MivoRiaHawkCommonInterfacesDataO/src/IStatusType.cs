/*
 * Exposes a settable byte StatusTypeId, so status type ids range from 0 to 255.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IStatusType
    {
        byte StatusTypeId { get; set; }
    }
}
