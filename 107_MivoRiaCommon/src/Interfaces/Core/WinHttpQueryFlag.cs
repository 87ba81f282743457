/*
 * Header selectors plus modifier bits on a uint base. Selectors are small indices, 0 through 78
 * plus Custom at 0xffff, and the four modifiers take the top four bits, 0x10000000 to 0x80000000,
 * so a selector ORed with modifiers keeps both parts apart. The uint base is needed because
 * 0x80000000 exceeds int.MaxValue, and a public uint-based enum is why the type is marked
 * CLSCompliant(false).
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    [CLSCompliant(false)]
    public enum WinHttpQueryFlag : uint
    {
        /// <summary>
        /// Selectors run from 0 to 78 with no gaps, so each index in that range has exactly one
        /// name.
        /// </summary>
        MimeVersion = 0,
        ContentType = 1,
        ContentTransferEncoding = 2,
        ContentId = 3,
        ContentDescription = 4,
        ContentLength = 5,
        ContentLanguage = 6,
        Allow = 7,
        Public = 8,
        Date = 9,
        Expires = 10,
        LastModified = 11,
        MessageId = 12,
        Uri = 13,
        DerivedFrom = 14,
        Cost = 15,
        Link = 16,
        Pragma = 17,
        Version = 18,
        StatusCode = 19,
        StatusText = 20,
        RawHeaders = 21,
        RawHeadersCrlf = 22,
        Connection = 23,
        Accept = 24,
        AcceptCharSet = 25,
        AcceptEncoding = 26,
        AcceptLanguage = 27,
        Authorization = 28,
        ContentEncoding = 29,
        Forwarded = 30,
        From = 31,
        IfModifiedSince = 32,
        Location = 33,
        OriginalUri = 34,
        Referer = 35,
        RetryAfter = 36,
        Server = 37,
        Title = 38,
        UserAgent = 39,
        WwwAuthenticate = 40,
        ProxyAuthenticate = 41,
        AcceptRanges = 42,
        SetCookie = 43,
        Cookie = 44,
        RequestMethod = 45,
        Refresh = 46,
        ContentDisposition = 47,
        Age = 48,
        CacheControl = 49,
        ContentBase = 50,
        ContentLocation = 51,
        ContentMD5 = 52,
        ContentRange = 53,
        ETag = 54,
        Host = 55,
        IfMatch = 56,
        IfNoneMatch = 57,
        IfRange = 58,
        IfUnmodifiedSince = 59,
        MaxForwards = 60,
        ProxyAuthorization = 61,
        Range = 62,
        TransferEncoding = 63,
        Upgrade = 64,
        Vary = 65,
        Via = 66,
        Warning = 67,
        Expect = 68,
        ProxyConnection = 69,
        UnlessModifiedSince = 70,
        EchoRequest = 71,
        EchoReply = 72,
        EchoHeaders = 73,
        EchoHeadersCrlf = 74,
        ProxySupport = 75,
        AuthenticationInfo = 76,
        PassportUrls = 77,
        PassportConfig = 78,

        /// <summary>
        /// Custom, 65535, sits above every numbered selector but below all the modifier bits.
        /// </summary>
        Custom = 0xffff,
        /// <summary>
        /// The enum has no Flags attribute, so a combined value prints as a number:
        /// Number|StatusCode is 0x20000013 and its ToString is "536870931".
        /// </summary>
        RequestHeaders = 0x80000000,
        SystemTime = 0x40000000,
        Number = 0x20000000,

        /*
         * WINHTTP_QUERY_FLAG_SYSTEMTIME - instructs WinHttpQueryHeaders to
         * convert the queried header value into a SYSTEMTIME structure. Only
         * relevant for Date, Expires, If-Modified-Since, Last-Modified and
         * Unless-Modified-Since headers
         *
         * WINHTTP_QUERY_FLAG_NUMBER - instructs WinHttpQueryHeaders to convert
         * the queried header value into a 32-bit number
         *
         * WINHTTP_QUERY_FLAG_COALESCE - WinHttpQueryHeaders coalesces multiple
         * headers of the same name
         */
        Coalesce = 0x10000000
    }
}
