/*
 * Lists the outcome codes a synthetic node can report, numbered the same as HTTP status codes, so
 * an integer status converts by cast: (AvailableSyntheticNodeReturnCode)404 is HttpNotFound.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableSyntheticNodeReturnCode : int
    {
        /// <summary>
        /// Zero is the enum's default value, so an unset field reads as None rather than as any
        /// HTTP status.
        /// </summary>
        None = 0,

        HttpContinue = 100,
        HttpSwitchingProtocols = 101,

        HttpOk = 200,
        HttpCreated = 201,
        HttpAccepted = 202,
        HttpNonAuthoritativeInformation = 203,
        HttpNoContent = 204,
        HttpResetContent = 205,
        HttpPartialContent = 206,

        HttpAmbiguous = 300,
        HttpMoved = 301,
        HttpRedirect = 302,
        HttpRedirectMethod = 303,
        HttpNotModified = 304,
        HttpUseProxy = 305,
        HttpUnused = 306,
        HttpRedirectKeepVerb = 307,

        HttpBadRequest = 400,
        HttpUnauthorized = 401,
        HttpPaymentRequired = 402,
        HttpForbidden = 403,
        HttpNotFound = 404,
        HttpMethodNotAllowed = 405,
        HttpNotAcceptable = 406,
        HttpProxyAuthenticationRequired = 407,
        HttpRequestTimeout = 408,
        HttpConflict = 409,
        HttpGone = 410,
        HttpLengthRequired = 411,
        HttpPreconditionFailed = 412,
        HttpRequestEntityTooLarge = 413,
        HttpRequestUriTooLong = 414,
        HttpUnsupportedMediaType = 415,
        HttpRequestedRangeNotSatisfiable = 416,
        HttpExpectationFailed = 417,

        /// <summary>
        /// Only codes up to 505 are named; casting another number such as 429 or 511 still compiles
        /// but matches no member.
        /// </summary>
        HttpInternalServerError = 500,
        HttpNotImplemented = 501,
        HttpBadGateway = 502,
        HttpServiceUnavailable = 503,
        HttpGatewayTimeout = 504,
        HttpVersionNotSupported = 505,
    }
}
