/*
 * Adds a localization key to an entry that already has a Name and an Id.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface ILocalizedEntryDto : INameAndIdDto
    {
        string LocalizedKey { get; }
    }
}
