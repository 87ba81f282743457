/*
 * Response contract: an Id, a critical-error flag, and messages that are added through AddMessage
 * and read through ReadOnlyMessageList.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IResponseDto : IDto
    {
        bool EncounteredCriticalError { get; }

        IList<IResponseMessageDto> ReadOnlyMessageList { get; }

        void AddMessage(IResponseMessageDto message);
    }
}
