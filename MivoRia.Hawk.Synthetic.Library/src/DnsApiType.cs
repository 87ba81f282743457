/*
 * Lists DNS resource record types with their numeric type codes, for example A as 1, MX as 15 and
 * Aaaa as 28. Casting a code read from a record to this enum gives its name. Codes that are not
 * listed still cast without error but have no name.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    public enum DnsApiType
    {
        A = 0x0001,
        NS = 0x0002,
        MD = 0x0003,
        MF = 0x0004,
        CName = 0x0005,
        Soa = 0x0006,
        MB = 0x0007,
        MG = 0x0008,
        MR = 0x0009,
        Null = 0x000a,
        Wks = 0x000b,
        Ptr = 0x000c,
        HInfo = 0x000d,
        MInfo = 0x000e,
        MX = 0x000f,
        Text = 0x0010,
        RP = 0x0011,
        AfsDB = 0x0012,
        X25 = 0x0013,
        ISdn = 0x0014,
        RT = 0x0015,
        Nsap = 0x0016,
        NsapPtr = 0x0017,
        Sig = 0x0018,
        Key = 0x0019,
        PX = 0x001a,
        GPos = 0x001b,
        Aaaa = 0x001c,
        Loc = 0x001d,
        Nxt = 0x001e,
        EId = 0x001f,
        NimLoc = 0x0020,
        Srv = 0x0021,
        AtmA = 0x0022,
        NAptr = 0x0023,
        KX = 0x0024,
        Cert = 0x0025,
        A6 = 0x0026,
        DName = 0x0027,
        Sink = 0x0028,
        Opt = 0x0029, //RFC 2671
        UInfo = 0x0064,
        UId = 0x0065,
        GId = 0x0066,
        Unspec = 0x0067,
        Addrs = 0x00f8,
        TKey = 0x00f9,
        TSig = 0x00fa,
        IXfr = 0x00fb,
        AXfr = 0x00fc,
        MailB = 0x00fd,
        MailA = 0x00fe,
        /// <summary>
        /// All and Any share the value 0x00ff, so they compare equal. ToString or Enum.GetName on
        /// that value may return either name.
        /// </summary>
        All = 0x00ff,
        Any = 0x00ff,
        /// <summary>
        /// Wins and WinsR use codes above 0xff00, outside the range of the other members.
        /// </summary>
        Wins = 0xff01,
        WinsR = 0xff02,
    }
}
