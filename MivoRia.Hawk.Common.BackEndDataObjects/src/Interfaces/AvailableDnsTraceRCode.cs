using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// DNS response code of a DNS trace step (RFC 1035/2136), plus Timeout and Unknown.
    /// </summary>
    public enum AvailableDnsTraceRCode : byte
    {
        NoError = 0,
        FormErr = 1,
        ServFail = 2,
        NxDomain = 3,
        NotImp = 4,
        Refused = 5,
        YxDomain = 6,
        YxRrSet = 7,
        NxRrSet = 8,
        NotAuth = 9,
        NotZone = 10,
        Timeout = 254,
        Unknown = 255,
        // names used by the Hawk synthetic library (009)
        FORMERR = FormErr, NOERROR = NoError, NONE = NoError, NOTAUTH = NotAuth, NOTIMP = NotImp, NOTIMPL = NotImp,
        NOTZONE = NotZone, NXDOMAIN = NxDomain, NXRRSET = NxRrSet, REFUSED = Refused, SERVFAIL = ServFail,
        TIMEOUT = Timeout, YXDOMAIN = YxDomain, YXRRSET = YxRrSet,
        ExistingDomain = 11,
        ExistingRrSet = 12,
        FormatError = 13,
        NameNotZone = 14,
        NonexistentDomain = 15,
        NonexistentRrSet = 16,
        NotAuthoritative = 17,
        NotImplementedError = 18,
        NxRr = 19,
        ServerError = 20,
        YxRr = 21
    }
}
