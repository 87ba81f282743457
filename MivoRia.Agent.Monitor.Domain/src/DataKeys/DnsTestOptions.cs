/*
 * Lists the option keys that configure a DNS test, from transport and DNSSEC switches to retry
 * counts, ignore lists and the choice of name server. All of them sit under "cp-dns.test.", and
 * EnableNetworkOutageDetection also carries the extra "flag." segment.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class DnsTestOptions
{
	[PublicAPI]
	public const string DnsViaTcp = "cp-dns.test.dns-via-tcp";

	[PublicAPI]
	public const string EdnsSubnet = "cp-dns.test.subnet";

	[PublicAPI]
	public const string EnableDnssec = "cp-dns.test.enable-dnssec";

	/// <summary>
	/// The only key here with the flag segment, so it is the only one that matches TestFlagPrefix.
	/// </summary>
	[PublicAPI]
	public const string EnableNetworkOutageDetection = "cp-dns.test.flag.enable-network-outage-detection";

	[PublicAPI]
	public const string ExperienceBiasTowardsBest = "cp-dns.test.exp-bias-towards-best";

	[PublicAPI]
	public const string ExperienceCacheTopLevelDomain = "cp-dns.test.exp-cache-tld";

	[PublicAPI]
	public const string HostNameBind = "cp-dns.test.enable-hostname-bind-mode";

	[PublicAPI]
	public const string NameServer = "cp-dns.test.server";

	[PublicAPI]
	public const string NoRecursion = "cp-dns.test.disable-recursion";

	[PublicAPI]
	public const string Nsid = "cp-dns.test.nsid";

	[PublicAPI]
	public const string QueryRetryCount = "cp-dns.test.query-retry-count";

	[PublicAPI]
	public const string QueryRetryTimeout = "cp-dns.test.query-retry-timeout";

	[PublicAPI]
	public const string QueryTypeName = "cp-dns.test.query-type";

	[PublicAPI]
	public const string TldHostIgnoreList = "cp-dns.test.tld-host-ignore-list";

	[PublicAPI]
	public const string TldServerMinimumFailureCount = "cp-dns.test.tld-server-minimum-failure-count";

	[PublicAPI]
	public const string TryNextNameServerUponFailure = "cp-dns.test.exp-try-next-server-upon-failure";

	internal const string TestPrefix = "cp-dns.test.";
	/// <summary>
	/// Extends TestPrefix, so any key that starts with "cp-dns.test.flag." also passes a TestPrefix
	/// check. To tell the two apart, a caller has to test for the flag prefix first.
	/// </summary>
	internal const string TestFlagPrefix = "cp-dns.test.flag.";
}
