namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// The Type of Alert Message
    /// </summary>
    public enum AvailableAlertMessageType
    {
        /// <summary>
        /// Explicit values keep stored ids stable if members are reordered.
        /// </summary>
        None = 0,

        EmailHtml = 1,

        EmailText = 2,

        EmailSms = 3,

        Rss = 4,

        Sms = 5,

        /// <summary>
        /// Apns and Gcm are push notification channels, next to the email, RSS and SMS channels.
        /// </summary>
        Apns = 6,

        Gcm = 7
    }
}
