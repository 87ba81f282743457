/*
 * Builds three NTP error keys from a private prefix. Each one equals, character for character, the
 * same-named constant in NtpTestOptions, so editing only one class makes them differ.
 */
using JetBrains.Annotations;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;

public class NtpTestErrors
{
	[PublicAPI]
	public const string ErrorInvalidOperatingMode = ErrorPrefix + "invalid-operating-mode";

	[PublicAPI]
	public const string ErrorKissOfDeathReceived = ErrorPrefix + "kiss-of-death-code-received";

	[PublicAPI]
	public const string ErrorOtherSocketFailure = ErrorPrefix + "other-socket-failure";

	private const string ErrorPrefix = "cp-ntp.results.error.";
}
