/*
 * Holds the key names and lookup tables that the DNS mapping code uses to read trace metric data.
 * Five short record field names serve as the shared keys of three section tables, which give the
 * full metric key for answer, authority and additional records. A caller can therefore swap one
 * table for another and read the same field from a different section. Two more tables turn error
 * key strings into trace error codes and into DNS return codes.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper
{
    internal static class DnsMapperConstants
    {
        public const string TCP = "TCP";

        # region Record Fields Keys

        /// <summary>
        /// These names are the keys of every section table below. The resolver indexes a table with
        /// them directly, so a table that lacks one of these names makes that lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public const string KeyName = "Name";
        public const string KeyClass = "Class";
        public const string KeyType = "Type";
        public const string KeyInfo = "Info";
        public const string KeyTtl = "Ttl";

        # endregion

        # region Dns Trace Token Keys and Values

        /// <summary>
        /// For example, KeyTtl here yields "cp-dns.results.answer.ttl", while the same key in
        /// AuthorityKeysTable yields "cp-dns.results.authority.ttl".
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AnswerKeysTable = new Dictionary<string, string>()
        {
            {KeyName, "cp-dns.results.answer.name" },
            {KeyClass, "cp-dns.results.answer.class" },
            {KeyType, "cp-dns.results.answer.type" },
            {KeyInfo, "cp-dns.results.answer.info" },
            {KeyTtl, "cp-dns.results.answer.ttl" }
        };

        /// <summary>
        /// Has the same five keys as AnswerKeysTable, pointing at the authority section's metric
        /// keys.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AuthorityKeysTable = new Dictionary<string, string>()
        {
            {KeyName, "cp-dns.results.authority.name" },
            {KeyClass, "cp-dns.results.authority.class" },
            {KeyType, "cp-dns.results.authority.type" },
            {KeyInfo, "cp-dns.results.authority.info" },
            {KeyTtl, "cp-dns.results.authority.ttl" }
        };

        /// <summary>
        /// Has the same five keys again, pointing at the additional section's metric keys.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AdditionalKeysTable = new Dictionary<string, string>()
        {
            {KeyName, "cp-dns.results.additional.name" },
            {KeyClass, "cp-dns.results.additional.class" },
            {KeyType, "cp-dns.results.additional.type" },
            {KeyInfo, "cp-dns.results.additional.info" },
            {KeyTtl, "cp-dns.results.additional.ttl" }
        };

        #endregion

        #region Dns Trace Return Codes and Errors Codes

        /// <summary>
        /// Holds 24 entries: 13 resolution, reachability and DNSSEC failures, then 11 keys named
        /// after DNS return codes. "timeout" maps to SendTimeout rather than to a value named
        /// Timeout. A key added twice to any of these initializers throws ArgumentException when
        /// the class is first used, so each key must stay unique within its table.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableDnsTraceErrorCode> DnsErrorsTable = new Dictionary<string, AvailableDnsTraceErrorCode>
        {
            {"cp-dns.results.error.timeout", AvailableDnsTraceErrorCode.SendTimeout},
            {"cp-dns.results.error.missing-host", AvailableDnsTraceErrorCode.MissingHost},
            {"cp-dns.results.error.too-many-cname-traversal", AvailableDnsTraceErrorCode.TooManyCnameTraversal},
            {"cp-dns.results.error.invalid-host", AvailableDnsTraceErrorCode.InvalidHost},
            {"cp-dns.results.error.too-many-levels", AvailableDnsTraceErrorCode.TooManyLevels},
            {"cp-dns.results.error.nameserver-resolution-timeout", AvailableDnsTraceErrorCode.NameserverResolutionTimeout},
            {"cp-dns.results.error.nameserver-resolution-failure", AvailableDnsTraceErrorCode.NameserverResolutionFailure},
            {"cp-dns.results.error.no-answers-or-authorities", AvailableDnsTraceErrorCode.NoAnswersOrAuthorities},
            {"cp-dns.results.error.no-valid-answers", AvailableDnsTraceErrorCode.NoValidAnswers},
            {"cp-dns.results.error.nameserver-unreachable", AvailableDnsTraceErrorCode.NameserverUnreachable},
            {"cp-dns.results.error.dnssec-answer-unsigned", AvailableDnsTraceErrorCode.DnssecAnswerUnsigned},
            {"cp-dns.results.error.dnssec-resolution-failure", AvailableDnsTraceErrorCode.DnssecResolutionFailure},
            {"cp-dns.results.error.dnssec-unknown", AvailableDnsTraceErrorCode.DnssecUnknown},
            {"cp-dns.results.error.none", AvailableDnsTraceErrorCode.None },
            {"cp-dns.results.error.form-err", AvailableDnsTraceErrorCode.FormErr },
            {"cp-dns.results.error.serv-fail", AvailableDnsTraceErrorCode.ServFail },
            {"cp-dns.results.error.nx-domain", AvailableDnsTraceErrorCode.NxDomain },
            {"cp-dns.results.error.not-imp", AvailableDnsTraceErrorCode.NotImp },
            {"cp-dns.results.error.refused", AvailableDnsTraceErrorCode.Refused },
            {"cp-dns.results.error.yx-domain", AvailableDnsTraceErrorCode.YxDomain },
            {"cp-dns.results.error.yxrr-set", AvailableDnsTraceErrorCode.YxrrSet },
            {"cp-dns.results.error.nxrr-set", AvailableDnsTraceErrorCode.NxrrSet },
            {"cp-dns.results.error.not-auth", AvailableDnsTraceErrorCode.NotAuth },
            {"cp-dns.results.error.not-zone", AvailableDnsTraceErrorCode.NotZone }
        };

        /// <summary>
        /// Each of these 12 keys also appears in DnsErrorsTable, so one key can yield both an error
        /// code and a return code. For example, "cp-dns.results.error.nx-domain" gives NxDomain
        /// there and NXDOMAIN here. Keys such as "missing-host" have no entry in this table.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableDnsTraceRCode> DnsReturnCodesTable = new Dictionary<string, AvailableDnsTraceRCode>
        {
            {"cp-dns.results.error.none", AvailableDnsTraceRCode.NONE },
            {"cp-dns.results.error.form-err", AvailableDnsTraceRCode.FORMERR },
            {"cp-dns.results.error.serv-fail", AvailableDnsTraceRCode.SERVFAIL },
            {"cp-dns.results.error.nx-domain", AvailableDnsTraceRCode.NXDOMAIN },
            {"cp-dns.results.error.not-imp", AvailableDnsTraceRCode.NOTIMPL },
            {"cp-dns.results.error.refused", AvailableDnsTraceRCode.REFUSED },
            {"cp-dns.results.error.yx-domain", AvailableDnsTraceRCode.YXDOMAIN },
            {"cp-dns.results.error.yxrr-set", AvailableDnsTraceRCode.YXRRSET },
            {"cp-dns.results.error.nxrr-set", AvailableDnsTraceRCode.NXRRSET },
            {"cp-dns.results.error.not-auth", AvailableDnsTraceRCode.NOTAUTH },
            {"cp-dns.results.error.not-zone", AvailableDnsTraceRCode.NOTZONE },
            {"cp-dns.results.error.timeout", AvailableDnsTraceRCode.TIMEOUT }
        };

        #endregion
    }
}
