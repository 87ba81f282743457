/*
 * Delivery channels as single bits from 1 to 64 in an int, so channels can be combined; for
 * example, EmailHtml | Sms is 17.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    [Flags()]
    public enum AvailableNotificationBitFlag : int {
        None = 0,
        EmailHtml = 1,
        EmailText = 2,
        EmailSms = 4,
        Rss = 8,
        Sms = 16,
        Apns = 32,
        Gcm = 64
    }
}
