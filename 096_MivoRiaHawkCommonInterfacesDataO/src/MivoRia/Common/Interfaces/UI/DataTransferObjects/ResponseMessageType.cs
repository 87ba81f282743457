/*
 * Response message kinds, with None at 0, so an unset type reads as None.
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
}
