/*
 * Defines the keys under which a DNS test reports its outcome: timings, the server queried, status
 * and error codes, DNSSEC traces and one key set for each section of the DNS message. Most keys
 * sit under "cp-dns.results.". The error code, error details and step time frame use the
 * "common.results." namespace instead, so a prefix check against ResultsPrefix misses those three.
 * Duration keys end in ".ms", and the level and group identifiers end in ".number".
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class DnsTestResults
{
	[PublicAPI]
	public const string ResultsDnssecTrace = "cp-dns.results.dnssec-trace";

	[PublicAPI]
	public const string ResultsDnssecTrustChain = "cp-dns.results.dnssec-trust-chain";

	[PublicAPI]
	public const string ResultsDnssecDuration = "cp-dns.results.dnssec-duration.ms";

	[PublicAPI]
	public const string ResultsDuration = "cp-dns.results.duration.ms";

	[PublicAPI]
	public const string ResultsEdnsClientSubnet = "cp-dns.results.edns-client-subnet";

	/// <summary>
	/// The same string as NtpTestOptions.ResultsErrorCode, so DNS and NTP results share one
	/// identical error-code key.
	/// </summary>
	[PublicAPI]
	public const string ResultsErrorCode = "common.results.error-code";

	[PublicAPI]
	public const string ResultsErrorDetails = "common.results.error-details";

	[PublicAPI]
	public const string ResultsNameServerId = "cp-dns.results.nsid";

	[PublicAPI]
	public const string ResultsServerHostNameBind = "cp-dns.results.hostname-bind";

	[PublicAPI]
	public const string ResultsStepTimeFrame = "common.results.metrics.timeframe.step";

	[PublicAPI]
	public const string ResultsUrl = "cp-dns.results.url";

	/// <summary>
	/// Recursion level, level id and group id are the only keys with the ".number" suffix.
	/// </summary>
	[PublicAPI]
	public const string ResultsRecursionLevel = "cp-dns.results.recursion-level.number";

	[PublicAPI]
	public const string ResultsLevelId = "cp-dns.results.level-id.number";

	[PublicAPI]
	public const string ResultsGroupId = "cp-dns.results.group-id.number";

	/// <summary>
	/// The answer, authority and additional groups each carry the same five fields (class, info,
	/// name, ttl, type), matching the resource-record sections of a DNS reply. The question group
	/// below has only class, name and type, because a DNS question holds no TTL or record data.
	/// </summary>
	[PublicAPI]
	public const string ResultsAnswerClass = "cp-dns.results.answer.class";

	[PublicAPI]
	public const string ResultsAnswerInfo = "cp-dns.results.answer.info";

	[PublicAPI]
	public const string ResultsAnswerName = "cp-dns.results.answer.name";

	[PublicAPI]
	public const string ResultsAnswerTtl = "cp-dns.results.answer.ttl";

	[PublicAPI]
	public const string ResultsAnswerType = "cp-dns.results.answer.type";

	[PublicAPI]
	public const string ResultsAuthorityClass = "cp-dns.results.authority.class";

	[PublicAPI]
	public const string ResultsAuthorityInfo = "cp-dns.results.authority.info";

	[PublicAPI]
	public const string ResultsAuthorityName = "cp-dns.results.authority.name";

	[PublicAPI]
	public const string ResultsAuthorityTtl = "cp-dns.results.authority.ttl";

	[PublicAPI]
	public const string ResultsAuthorityType = "cp-dns.results.authority.type";

	[PublicAPI]
	public const string ResultsAdditionalClass = "cp-dns.results.additional.class";

	[PublicAPI]
	public const string ResultsAdditionalInfo = "cp-dns.results.additional.info";

	[PublicAPI]
	public const string ResultsAdditionalName = "cp-dns.results.additional.name";

	[PublicAPI]
	public const string ResultsAdditionalTtl = "cp-dns.results.additional.ttl";

	[PublicAPI]
	public const string ResultsAdditionalType = "cp-dns.results.additional.type";

	[PublicAPI]
	public const string ResultsQuestionClass = "cp-dns.results.question.class";

	[PublicAPI]
	public const string ResultsQuestionName = "cp-dns.results.question.name";

	[PublicAPI]
	public const string ResultsQuestionType = "cp-dns.results.question.type";

	/// <summary>
	/// Server duration and server name share the "cp-dns.results.server." segment with the address,
	/// port and ping keys further down.
	/// </summary>
	[PublicAPI]
	public const string ResultsNameServerDuration = "cp-dns.results.server.duration.ms";

	[PublicAPI]
	public const string ResultsNameServer = "cp-dns.results.server.name";

	[PublicAPI]
	public const string ResultsStatus = "cp-dns.results.status";

	[PublicAPI]
	public const string ResultsServerAddress = "cp-dns.results.server.address";

	[PublicAPI]
	public const string ResultsServerPort = "cp-dns.results.server.port";

	[PublicAPI]
	public const string ResultsProtocol = "cp-dns.results.protocol";

	[PublicAPI]
	public const string ResultsReceivedBytes = "cp-dns.results.received-bytes";

	/// <summary>
	/// The ping keys extend the server segment, so a key such as
	/// "cp-dns.results.server.ping.duration.ms" matches both ServerPrefix and ServerPingPrefix.
	/// </summary>
	[PublicAPI]
	public const string ResultsServerPingRoundTripTimes = "cp-dns.results.server.ping.round-trip-times";

	[PublicAPI]
	public const string ResultsServerPingDuration = "cp-dns.results.server.ping.duration.ms";

	[PublicAPI]
	public const string ResultsServerPingErrorCode = "cp-dns.results.server.ping.error-code";

	[PublicAPI]
	public const string ResultsNetworkOutageDetected = "cp-dns.results.is-network-outage-detected";

	internal const string ResultsPrefix = "cp-dns.results.";
	/// <summary>
	/// Each private prefix equals the leading text of its group's keys. The keys are written out in
	/// full rather than built from these prefixes, and being private, the prefixes are not visible
	/// to callers outside this class.
	/// </summary>
	private const string AnswerPrefix = "cp-dns.results.answer.";
	private const string AuthorityPrefix = "cp-dns.results.authority.";
	private const string AdditionalPrefix = "cp-dns.results.additional.";
	private const string QuestionPrefix = "cp-dns.results.question.";
	private const string ServerPrefix = "cp-dns.results.server.";
	private const string ServerPingPrefix = "cp-dns.results.server.ping.";
}
