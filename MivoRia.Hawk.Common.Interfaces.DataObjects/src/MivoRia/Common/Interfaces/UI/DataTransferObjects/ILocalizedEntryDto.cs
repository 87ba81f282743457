/*
 * Adds a read-only LocalizedKey string to an entry that already carries Name and Id.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface ILocalizedEntryDto : INameAndIdDto, IDto
   {
      #region auto property
      string LocalizedKey { get; }
      #endregion

   }
}
