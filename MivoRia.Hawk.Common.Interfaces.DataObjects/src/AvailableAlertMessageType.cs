/*
 * Lists alert message kinds, numbered implicitly from zero, so None is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableAlertMessageType
    {
        None,
        EmailHtml,
        EmailText,
        EmailSms,
        Rss,
        Sms,
        Apns,
        Gcm,
        VoiceCall
    }
}
