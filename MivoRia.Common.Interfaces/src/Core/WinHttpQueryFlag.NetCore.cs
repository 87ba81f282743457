using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHTTP query type
    /// </summary>
    public enum WinHttpQueryFlag : uint
    {
        /// <summary>
        /// String.  The version number of the MIME specification.
        /// </summary>
        MimeVersion = 0,

        /// <summary>
        /// String. The content type of the resource, for example "text/html".
        /// </summary>
        ContentType = 1,

        /// <summary>
        /// String. The method used to encode the resource, for example Base64.
        /// </summary>
        ContentTransferEncoding = 2,

        /// <summary>
        /// String.  The content identifier for the resource.
        /// </summary>
        ContentId = 3,

        /// <summary>
        /// String.  A description of the resource.
        /// </summary>
        ContentDescription = 4,

        /// <summary>
        /// Numeric.  The length, in bytes, of the resource.
        /// </summary>
        ContentLength = 5,

        /// <summary>
        /// String.  The natural language used in the resource.
        /// </summary>
        ContentLanguage = 6,

        /// <summary>
        /// String. The HTTP methods supported by the server.
        /// </summary>
        Allow = 7,

        /// <summary>
        /// String. A list of non-standard commands supported by a server. This header is sent only by servers.
        /// </summary>
        Public = 8,

        /// <summary>
        /// SYSTEMTIME.  The date and time at which the resource was sent.
        /// </summary>
        Date = 9,

        /// <summary>
        /// SYSTEMTIME.  The date and time at which the resource should be
        /// considered out of date.
        /// </summary>
        Expires = 10,

        /// <summary>
        /// SYSTEMTIME.  The date and time at which the resource was last modified.
        /// </summary>
        LastModified = 11,

        /// <summary>
        /// String.  A unique identifier for an e-mail message.
        /// </summary>
        MessageId = 12,

        /// <summary>
        /// String.  A URI that can be used to request the resource.
        /// </summary>
        Uri = 13,

        /// <summary>
        /// String.  A URI that points to the original resource.
        /// </summary>
        DerivedFrom = 14,

        /// <summary>
        /// String.  The cost of the URI retrieval.
        /// </summary>
        Cost = 15,

        /// <summary>
        /// String.  Links to other resources.
        /// </summary>
        Link = 16,

        /// <summary>
        /// String.  A list of implementation-specific directives.
        /// </summary>
        Pragma = 17,

        /// <summary>
        /// String.  The HTTP version of the server's response.
        /// </summary>
        Version = 18,

        /// <summary>
        /// Numeric.  The HTTP status code.
        /// </summary>
        StatusCode = 19,

        /// <summary>
        /// String.  The HTTP status description.
        /// </summary>
        StatusText = 20,

        /// <summary>
        /// String.  All the response header information.
        /// </summary>
        RawHeaders = 21,

        /// <summary>
        /// String.  All the response header information, not separated by zeroes.
        /// </summary>
        RawHeadersCrlf = 22,

        /// <summary>
        /// String.  Indicates the type of connection established between the
        /// client and server.
        /// </summary>
        Connection = 23,

        /// <summary>
        /// String.  The media/content/object types that the client receives.
        /// </summary>
        Accept = 24,

        /// <summary>
        /// String.  The character set that is acceptable to the client.
        /// </summary>
        AcceptCharSet = 25,

        /// <summary>
        /// String.  Encodings the client application accepts.
        /// </summary>
        AcceptEncoding = 26,

        /// <summary>
        /// String.  The languages the client supports.
        /// </summary>
        AcceptLanguage = 27,

        /// <summary>
        /// String.  The authorization header sent from client to server.
        /// </summary>
        Authorization = 28,

        /// <summary>
        /// String.  The content encodings supported by the client.
        /// </summary>
        ContentEncoding = 29,

        /// <summary>
        /// String.  The forwarded from header sent from client to proxy.
        /// </summary>
        Forwarded = 30,

        /// <summary>
        /// String.  The email address of the client user.
        /// </summary>
        From = 31,

        /// <summary>
        /// SYSTEMTIME.  Compares the date string in the header with the
        /// last-modified time of the document on the server.
        /// </summary>
        IfModifiedSince = 32,

        /// <summary>
        /// String.  The URI location of a document.
        /// </summary>
        Location = 33,

        /// <summary>
        /// String.  The original URI that was requested by client.
        /// </summary>
        OriginalUri = 34,

        /// <summary>
        /// String.  The URI of the resource from which the resource request
        /// originated, for example, 'http://www.msdn.microsoft.com'
        /// </summary>
        Referer = 35,

        /// <summary>
        /// SYSTEMTIME.  The time, in seconds, after which the client is
        /// supposed to retry the request.
        /// </summary>
        RetryAfter = 36,

        /// <summary>
        /// String.  The name of the responding server.
        /// </summary>
        Server = 37,

        /// <summary>
        /// String.  The title of the resource.
        /// </summary>
        Title = 38,

        /// <summary>
        /// String.  Text identifying the client's software.
        /// </summary>
        UserAgent = 39,

        /// <summary>
        /// String.  A challenge for HTTP WWW authentication.
        /// </summary>
        WwwAuthenticate = 40,

        /// <summary>
        /// String.  A challenge for HTTP proxy authentication.
        /// </summary>
        ProxyAuthenticate = 41,

        /// <summary>
        /// String.  The HTTP protocol specifies that if a resource returned as
        /// a response supports byte range requests then it must include
        /// an 'Accept-Ranges: bytes' header in the response. If the
        /// response does not support byte range requests then it must
        /// include an 'Accept-Ranges: none' header in the response.
        /// </summary>
        AcceptRanges = 42,

        /// <summary>
        /// Values 0 to 78 are header indexes that are passed as the low part of a query; the last
        /// four members are modifier bits that are OR-ed onto an index.
        /// </summary>
        SetCookie = 43,

        Cookie = 44,

        /// <summary>
        /// String.  The method being used to make a httpRequest.
        /// </summary>
        RequestMethod = 45,

        Refresh = 46,

        ContentDisposition = 47,

        /// <summary>
        /// String.  The HTTP protocol defines an 'age' header that should
        /// indicate the amount of time in seconds that a cached object has
        /// been in a proxy cache. This is an optional header and not
        /// all proxies will return an 'Age' header.
        /// </summary>
        Age = 48,

        CacheControl = 49,

        /// <summary>
        /// String. The content's base URI.
        /// </summary>
        ContentBase = 50,

        /// <summary>
        /// String.  Used to indicate the resource being retrieved and reflects
        /// the URI used to retrieve it.
        /// </summary>
        ContentLocation = 51,

        /// <summary>
        /// String.  Contains an MD5 digest of the object.
        /// </summary>
        ContentMD5 = 52,

        /// <summary>
        /// String.  Indicates where in the resource a message fragment belongs.
        /// </summary>
        ContentRange = 53,

        /// <summary>
        /// String.  The ETag HTTP response header may be used to help caches
        /// perform validations on duplicate cache entries to eliminate
        /// the retrieval of unnecessary duplicate content from the
        /// origin content server.
        /// </summary>
        ETag = 54,

        Host = 55,

        /// <summary>
        /// String.  The 'If-Match' header is used to make a request
        /// conditional. The client can request an object only if a
        /// specific resource exists or if a resource does not exist with
        /// certain 'ETag' values. This header can be used in requests
        /// with POST, PUT, and DELETE methods to protect the server from
        /// accidental overwrites from multiple clients.
        /// </summary>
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
        /// If a custom header is to be queried for, this is the header element you
        /// should pass to WinHttpQueryHeaders(). WinHttpQueryHeaders() will look for
        /// the header element specified in szInfoLevel. If this is set to 'RAW_HEADER'
        /// then WinHttpQueryHeaders() will look only in the unknown header elements for
        /// the requested header. If this is set to 'RAW_HEADER_CRLF', then WinHttpQueryHeaders()
        /// will look for the header element in both known and unknown elements.
        /// </summary>
        Custom = 0xffff,

        /// <summary>
        /// Modifier bit: the query reads the request headers instead of the response headers. It is
        /// the top bit of the uint.
        /// </summary>
        RequestHeaders = 0x80000000,

        /// <summary>
        /// Modifier bit that returns the header as a SYSTEMTIME. For example, Date | SystemTime =
        /// 0x40000009.
        /// </summary>
        SystemTime = 0x40000000,

        /// <summary>
        /// Modifier bit that returns the header as a number. For example, StatusCode | Number =
        /// 0x20000013.
        /// </summary>
        Number = 0x20000000,

        /// <summary>
        /// This member has no Flags attribute, so combinations such as these print as plain
        /// numbers.
        /// </summary>
        Coalesce = 0x10000000,
    }
}
