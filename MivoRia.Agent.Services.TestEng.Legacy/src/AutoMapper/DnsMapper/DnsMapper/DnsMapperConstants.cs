/*
 * Static lookup tables for the DNS mapper. Two of them translate result strings of the form
 * "cp-dns.results.error.*" into trace error codes and DNS response codes. The other three give,
 * for each response section (answer, authority, additional), the metric-data key behind each
 * logical record field. The Key* constants are the shared field names that index all three section
 * tables. StepResultsToDnsResponseDataConverter uses the KeyName entry of a section table to
 * decide which metrics belong to that section.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.DnsMapper
{
    static class DnsMapperConstants
    {
        public const string TCP = "TCP";
        /// <summary>
        /// KeyClass, KeyInfo, KeyName, KeyTtl and KeyType are the logical field names that key
        /// every *KeysTable, so one field name resolves to a different metric key in each section.
        /// </summary>
        public const string KeyClass = "Class";
        public const string KeyInfo = "Info";
        public const string KeyName = "Name";
        public const string KeyTtl = "Ttl";
        public const string KeyType = "Type";
        /// <summary>
        /// Maps an error result string to its trace error code. Lookups are case-sensitive with the
        /// default comparer. An unlisted string has no entry, so the indexer throws
        /// KeyNotFoundException and TryGetValue returns false. A duplicate key in this initializer
        /// throws on the first access to the class.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableDnsTraceErrorCode> DnsErrorsTable = new Dictionary<string, AvailableDnsTraceErrorCode>
            {
                { "cp-dns.results.error.none", AvailableDnsTraceErrorCode.None },
                { "cp-dns.results.error.nameserver-resolution-failure", AvailableDnsTraceErrorCode.NameServerResolutionFailure },
                { "cp-dns.results.error.nameserver-unreachable", AvailableDnsTraceErrorCode.NameServerUnreachable },
                { "cp-dns.results.error.form-err", AvailableDnsTraceErrorCode.FormatError },
                { "cp-dns.results.error.serv-fail", AvailableDnsTraceErrorCode.ServerFailure },
                { "cp-dns.results.error.nx-domain", AvailableDnsTraceErrorCode.NoSuchDomain },
                { "cp-dns.results.error.not-imp", AvailableDnsTraceErrorCode.NotImplemented },
                { "cp-dns.results.error.refused", AvailableDnsTraceErrorCode.Refused },
                { "cp-dns.results.error.yx-domain", AvailableDnsTraceErrorCode.YxDomain },
                { "cp-dns.results.error.yxrr-set", AvailableDnsTraceErrorCode.YxRrset },
                { "cp-dns.results.error.nxrr-set", AvailableDnsTraceErrorCode.NxRrset },
                { "cp-dns.results.error.not-auth", AvailableDnsTraceErrorCode.NotAuth },
                { "cp-dns.results.error.not-zone", AvailableDnsTraceErrorCode.NotZone },
                { "cp-dns.results.error.missing-host", AvailableDnsTraceErrorCode.MissingHost },
                { "cp-dns.results.error.dnssec-answer-unsigned", AvailableDnsTraceErrorCode.DnssecAnswerUnsigned },
                { "cp-dns.results.error.dnssec-resolution-failure", AvailableDnsTraceErrorCode.DnssecFailure },
                { "cp-dns.results.error.dnssec-unknown", AvailableDnsTraceErrorCode.DnssecUnknown },
                { "cp-dns.results.error.invalid-host", AvailableDnsTraceErrorCode.BadOwnerName },
                { "cp-dns.results.error.timeout", AvailableDnsTraceErrorCode.Time },
                { "cp-dns.results.error.too-many-cname-traversal", AvailableDnsTraceErrorCode.TooManyTraversals },
                { "cp-dns.results.error.too-many-levels", AvailableDnsTraceErrorCode.TooManyLevelsResolution },
                { "cp-dns.results.error.nameserver-resolution-timeout", AvailableDnsTraceErrorCode.NSTimeout },
                { "cp-dns.results.error.no-answers-or-authorities", AvailableDnsTraceErrorCode.NoAnswersOrAuthorities },
                { "cp-dns.results.error.no-valid-answers", AvailableDnsTraceErrorCode.NoValidAnswers }
            };

        /// <summary>
        /// Covers only the error strings that also have a DNS return code. For example,
        /// "cp-dns.results.error.nx-domain" gives NxDomain here and NoSuchDomain in DnsErrorsTable,
        /// while "cp-dns.results.error.missing-host" has no entry here at all.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableDnsTraceRCode> DnsReturnCodesTable = new Dictionary<string, AvailableDnsTraceRCode>
            {
                { "cp-dns.results.error.none", AvailableDnsTraceRCode.NoError },
                { "cp-dns.results.error.form-err", AvailableDnsTraceRCode.FormErr },
                { "cp-dns.results.error.serv-fail", AvailableDnsTraceRCode.ServFail },
                { "cp-dns.results.error.not-auth", AvailableDnsTraceRCode.NotAuth },
                { "cp-dns.results.error.not-imp", AvailableDnsTraceRCode.NotImp },
                { "cp-dns.results.error.not-zone", AvailableDnsTraceRCode.NotZone },
                { "cp-dns.results.error.nx-domain", AvailableDnsTraceRCode.NxDomain },
                { "cp-dns.results.error.nxrr-set", AvailableDnsTraceRCode.NxRr },
                { "cp-dns.results.error.refused", AvailableDnsTraceRCode.Refused },
                { "cp-dns.results.error.yx-domain", AvailableDnsTraceRCode.YxDomain },
                { "cp-dns.results.error.yxrr-set", AvailableDnsTraceRCode.YxRr },
                { "cp-dns.results.error.timeout", AvailableDnsTraceRCode.Timeout }
            };

        /// <summary>
        /// Field-to-metric-key map for the answer section. Its KeyName entry is indexed directly by
        /// the response converter to pick answer metrics, so removing it would throw
        /// KeyNotFoundException there.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AnswerKeysTable = new Dictionary<string, string>
        {
            {  KeyName, "cp-dns.results.answer.name" },
            {  KeyClass, "cp-dns.results.answer.class" },
            {  KeyType, "cp-dns.results.answer.type" },
            {  KeyInfo, "cp-dns.results.answer.info" },
            {  KeyTtl, "cp-dns.results.answer.ttl" }
        };

        /// <summary>
        /// Same five logical fields as AnswerKeysTable, mapped to authority-section metric keys. It
        /// must keep its KeyName entry for the same reason.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AuthorityKeysTable = new Dictionary<string, string>
        {
            {  KeyName, "cp-dns.results.authority.name" },
            {  KeyClass, "cp-dns.results.authority.class" },
            {  KeyType, "cp-dns.results.authority.type" },
            {  KeyInfo, "cp-dns.results.authority.info" },
            {  KeyTtl, "cp-dns.results.authority.ttl" }
        };

        /// <summary>
        /// Same five logical fields, mapped to additional-section metric keys. It must keep its
        /// KeyName entry for the same reason.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AdditionalKeysTable = new Dictionary<string, string>
        {
            {  KeyName, "cp-dns.results.additional.name" },
            {  KeyClass, "cp-dns.results.additional.class" },
            {  KeyType, "cp-dns.results.additional.type" },
            {  KeyInfo, "cp-dns.results.additional.info" },
            {  KeyTtl, "cp-dns.results.additional.ttl" }
        };
    }
}
