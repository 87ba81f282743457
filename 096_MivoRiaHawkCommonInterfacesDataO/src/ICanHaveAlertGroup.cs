/*
 * Implemented by objects that carry an optional, nullable alert group id.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface ICanHaveAlertGroup
    {
        int? AlertGroupId { get; set; }
    }
}
