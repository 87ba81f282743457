/*
 * Ways a contact can be notified. Email and EmailSms are plain values 3 and 4, while Sms, Apns and
 * Gcm are the single bits 16, 32 and 64.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Notification method supported by a Contact.
    /// </summary>
    public enum ContactNotificationType
    {
        None = 0,

        #region Online Contact notifications

        Email = 3,
        EmailSms = 4,
        Sms = 1 << 4,

        #endregion

        #region Direct to device notifications

        Apns = 1 << 5,
        Gcm = 1 << 6

        #endregion
    }
}
