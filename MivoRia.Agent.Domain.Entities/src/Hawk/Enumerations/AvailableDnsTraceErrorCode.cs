/*
 * Lists DNS trace error codes packed into one byte and grouped by numeric range: 0 to 14 for trace
 * outcomes, 20 to 22 for DNSSEC, 58 and 59 for other failures, 100 to 110 for DNS response codes
 * and 201 to 255 for socket errors. No member sits in the gaps between these ranges, so a code's
 * range alone tells its group.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableDnsTraceErrorCode: byte{
		None,
		Timeout,
		DirectNoIPAddressFailure,
		DirectNoHostFailure,
		ContentRegexFailure,
		TooManyCNameTraversals,
		HasCNameTraversalWithError,
		InvalidHost,
		TooManyLevels,
		NameServerResolutionTimeout,
		Unknown,
		NameServerResolutionFailure,
		NoAnswersOrAuthorities,
		NoValidAnswers,
		NameServerUnreachable,
		/// <summary>
		/// The explicit start resets the count, so DnssecResolutionFailure is 21 and DnssecUnknown
		/// is 22.
		/// </summary>
		DnssecAnswerUnsigned = 20,
		DnssecResolutionFailure,
		DnssecUnknown,
		OtherAddressFailure = 58,
		OtherDnsFailure,

		/* DNS Response Code values */
		ReturnCodeTimeout = 100,
		/// <summary>
		/// From here each value is the DNS RCODE plus 100, e.g. NXDomain, RCODE 3, is 103.
		/// </summary>
		ReturnCodeFormErr,
		ReturnCodeServFail,
		ReturnCodeNXDomain,
		ReturnCodeNotImp,
		ReturnCodeRefused,
		ReturnCodeYXDomain,
		ReturnCodeYXRRSet,
		ReturnCodeNXRRSet,
		ReturnCodeNotAuth,
		ReturnCodeNotZone,

		/* Socket Error values */
		SocketErrorOperationAborted = 201,
		SocketErrorIOPending,
		SocketErrorInterrupted,
		SocketErrorAccessDenied,
		SocketErrorFault,
		SocketErrorInvalidArgument,
		SocketErrorTooManyOpenSockets,
		SocketErrorWouldBlock,
		SocketErrorInProgress,
		SocketErrorAlreadyInProgress,
		SocketErrorNotSocket,
		SocketErrorDestinationAddressRequired,
		SocketErrorMessageSize,
		SocketErrorProtocolType,
		SocketErrorProtocolOption,
		SocketErrorProtocolNotSupported,
		SocketErrorSocketNotSupported,
		SocketErrorOperationNotSupported,
		SocketErrorProtocolFamilyNotSupported,
		SocketErrorAddressFamilyNotSupported,
		SocketErrorAddressAlreadyInUse,
		SocketErrorAddressNotAvailable,
		SocketErrorNetworkDown,
		SocketErrorNetworkUnreachable,
		SocketErrorNetworkReset,
		SocketErrorConnectionAborted,
		SocketErrorConnectionReset,
		SocketErrorNoBufferSpaceAvailable,
		SocketErrorIsConnected,
		SocketErrorNotConnected,
		SocketErrorShutdown,
		SocketErrorTimedOut,
		/// <summary>
		/// The explicit 234 leaves 233 without a member; HostDown then counts on as 235.
		/// </summary>
		SocketErrorConnectionRefused = 234,
		SocketErrorHostDown,
		SocketErrorHostUnreachable,
		SocketErrorProcessLimit,
		SocketErrorSystemNotReady,
		SocketErrorVersionNotSupported,
		SocketErrorNotInitialized,
		SocketErrorDisconnecting,
		SocketErrorTypeNotFound,
		SocketErrorHostNotFound,
		SocketErrorTryAgain,
		SocketErrorNoRecovery,
		SocketErrorNoData,
		/// <summary>
		/// 255 is the byte maximum, so a member added after this without a value would not compile.
		/// </summary>
		SocketErrorUnknown = 255
	}
}
