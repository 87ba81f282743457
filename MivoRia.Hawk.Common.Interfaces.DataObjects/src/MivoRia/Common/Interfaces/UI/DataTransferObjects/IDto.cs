/*
 * Base contract for data transfer objects: each exposes a read-only long Id.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IDto
   {
      #region auto property
      long Id { get; }
      #endregion
   }
}
