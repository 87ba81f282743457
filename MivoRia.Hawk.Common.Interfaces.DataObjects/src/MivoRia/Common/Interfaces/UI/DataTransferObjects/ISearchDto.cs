namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   /// <summary>
   /// Marker base of all search criteria DTOs.
   /// </summary>
   public interface ISearchDto
   {
   }
}
