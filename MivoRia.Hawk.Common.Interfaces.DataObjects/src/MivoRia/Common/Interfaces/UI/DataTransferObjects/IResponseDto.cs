/*
 * Response envelope: an Id, a critical-error flag, and messages added through AddMessage and
 * listed in ReadOnlyMessageList.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public interface IResponseDto: IDto
   {
      #region Read-only property
      bool EncounteredCriticalError { get; }

      IList<IResponseMessageDto> ReadOnlyMessageList { get; }
      #endregion

      void AddMessage(IResponseMessageDto message);
   }
}
