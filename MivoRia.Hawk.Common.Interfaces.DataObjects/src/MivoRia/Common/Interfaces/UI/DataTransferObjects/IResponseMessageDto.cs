/*
 * Defines message type and severity enums plus a read-only message contract holding both, the text
 * and a FieldName; an unset enum holds its zero member, None or Warning.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
   public enum ResponseMessageType
   {
      None,

      UserNotFound,
      InvalidInput,

      DbRollbackPossibleDuplicateItem,
      TooMuchData,
      FeatureNotAvailable,
   }

   public enum ResponseMessageLevel
   {
      Warning,
      Exception,
      Information,
      Confirmation,
   }

   public interface IResponseMessageDto
   {
      #region auto property
      ResponseMessageType MessageType { get; }
      string MessageText { get; }
      ResponseMessageLevel MessageLevel { get; }
      string FieldName { get; }
      #endregion

   }
}
