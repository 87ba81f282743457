/*
 * One response message: its type, text and level, and the name of the field it refers to.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface IResponseMessageDto
    {
        ResponseMessageType MessageType { get; }
        string MessageText { get; }
        ResponseMessageLevel MessageLevel { get; }
        string FieldName { get; }
    }
}
