/*
 * Adds a read-only Name to the Id that every IDto carries.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface INameAndIdDto : IDto
   {
      #region auto property
      string Name { get; }
      #endregion

   }
}
