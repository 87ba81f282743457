/*
 * Holds the string keys that name each failure outcome of a DNS test, plus one key for the
 * no-error case. Every value is a compile-time constant, so code in other assemblies embeds the
 * literal text and must be rebuilt if a value changes. The JetBrains PublicAPI marker keeps code
 * analysis from flagging members that nothing in this project reads.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class DnsTestErrors
{
	[PublicAPI]
	public const string ErrorDirectNoHostFailure = "cp-dns.results.error.missing-host";

	[PublicAPI]
	public const string ErrorInvalidHost = "cp-dns.results.error.invalid-host";

	[PublicAPI]
	public const string ErrorInvalidUrl = "common.results.error.other.invalid-url";

	[PublicAPI]
	public const string ErrorNameServerResolutionFailure = "cp-dns.results.error.nameserver-resolution-failure";

	[PublicAPI]
	public const string ErrorNameServerResolutionTimeout = "cp-dns.results.error.nameserver-resolution-timeout";

	[PublicAPI]
	public const string ErrorNameServerUnreachable = "cp-dns.results.error.nameserver-unreachable";

	[PublicAPI]
	public const string ErrorNone = "cp-dns.results.error.none";

	[PublicAPI]
	public const string ErrorNoAnswersOrAuthorities = "cp-dns.results.error.no-answers-or-authorities";

	[PublicAPI]
	public const string ErrorNoValidAnswers = "cp-dns.results.error.no-valid-answers";

	/// <summary>
	/// The ReturnCode keys follow the standard DNS response codes, with one key each for FORMERR,
	/// NOTAUTH, NOTIMP, NOTZONE, NXDOMAIN, NXRRSET, REFUSED, SERVFAIL, YXDOMAIN and YXRRSET.
	/// </summary>
	[PublicAPI]
	public const string ErrorReturnCodeFormErr = "cp-dns.results.error.form-err";

	[PublicAPI]
	public const string ErrorReturnCodeNotAuth = "cp-dns.results.error.not-auth";

	[PublicAPI]
	public const string ErrorReturnCodeNotImp = "cp-dns.results.error.not-imp";

	[PublicAPI]
	public const string ErrorReturnCodeNotZone = "cp-dns.results.error.not-zone";

	[PublicAPI]
	public const string ErrorReturnCodeNXDomain = "cp-dns.results.error.nx-domain";

	[PublicAPI]
	public const string ErrorReturnCodeNXRRSet = "cp-dns.results.error.nxrr-set";

	[PublicAPI]
	public const string ErrorReturnCodeRefused = "cp-dns.results.error.refused";

	[PublicAPI]
	public const string ErrorReturnCodeServFail = "cp-dns.results.error.serv-fail";

	[PublicAPI]
	public const string ErrorReturnCodeYXDomain = "cp-dns.results.error.yx-domain";

	[PublicAPI]
	public const string ErrorReturnCodeYXRRSet = "cp-dns.results.error.yxrr-set";

	[PublicAPI]
	public const string ErrorTimeout = "cp-dns.results.error.timeout";

	[PublicAPI]
	public const string ErrorTooManyCnameTraversal = "cp-dns.results.error.too-many-cname-traversal";

	[PublicAPI]
	public const string ErrorTooManyLevels = "cp-dns.results.error.too-many-levels";

	[PublicAPI]
	public const string ErrorDnssecAnswerUnsigned = "cp-dns.results.error.dnssec-answer-unsigned";

	[PublicAPI]
	public const string ErrorDnssecResolutionFailure = "cp-dns.results.error.dnssec-resolution-failure";

	[PublicAPI]
	public const string ErrorDnssecUnknown = "cp-dns.results.error.dnssec-unknown";

	/// <summary>
	/// Equals the leading text of every key above except ErrorInvalidUrl. Those keys are spelled
	/// out in full rather than built from this constant, so editing it leaves them unchanged.
	/// </summary>
	internal const string ErrorPrefix = "cp-dns.results.error.";
}
