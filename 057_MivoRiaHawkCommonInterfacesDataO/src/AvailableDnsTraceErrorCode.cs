namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Stored as a byte, so every code must fit between 0 and 255. SocketErrorUnknown already takes
	/// 255. The codes are grouped by range. The low numbers are trace outcomes. The 20s are DNSSEC
	/// results. 58 and 59 are catch-all failures. Codes from 101 to 110 are 100 plus the DNS
	/// response code: for example, NXDomain is response code 3, so it becomes 103. Codes from 201
	/// up are socket errors. 233 is skipped, and nothing but the final catch-all sits between 246
	/// and 255.
	/// </summary>
	public enum AvailableDnsTraceErrorCode : byte
	{
		None = 0,
		Timeout = 1,
		DirectNoIPAddressFailure = 2,
		DirectNoHostFailure = 3,
		ContentRegexFailure = 4,
		TooManyCNameTraversals = 5,
		HasCNameTraversalWithError = 6,
		InvalidHost = 7,
		TooManyLevels = 8,
		NameServerResolutionTimeout = 9,
		Unknown = 10,
		NameServerResolutionFailure = 11,
		NoAnswersOrAuthorities = 12,
		NoValidAnswers = 13,
		NameServerUnreachable = 14,
		DnssecAnswerUnsigned = 20,
		DnssecResolutionFailure = 21,
		DnssecUnknown = 22,
		OtherAddressFailure = 58,
		OtherDnsFailure = 59,
		/// <summary>
		/// It shares the 100 base with the response codes but does not follow the pattern of 100
		/// plus a response code.
		/// </summary>
		ReturnCodeTimeout = 100,
		ReturnCodeFormErr = 101,
		ReturnCodeServFail = 102,
		ReturnCodeNXDomain = 103,
		ReturnCodeNotImp = 104,
		ReturnCodeRefused = 105,
		ReturnCodeYXDomain = 106,
		ReturnCodeYXRRSet = 107,
		ReturnCodeNXRRSet = 108,
		ReturnCodeNotAuth = 109,
		ReturnCodeNotZone = 110,
		SocketErrorOperationAborted = 201,
		SocketErrorIOPending = 202,
		SocketErrorInterrupted = 203,
		SocketErrorAccessDenied = 204,
		SocketErrorFault = 205,
		SocketErrorInvalidArgument = 206,
		SocketErrorTooManyOpenSockets = 207,
		SocketErrorWouldBlock = 208,
		SocketErrorInProgress = 209,
		SocketErrorAlreadyInProgress = 210,
		SocketErrorNotSocket = 211,
		SocketErrorDestinationAddressRequired = 212,
		SocketErrorMessageSize = 213,
		SocketErrorProtocolType = 214,
		SocketErrorProtocolOption = 215,
		SocketErrorProtocolNotSupported = 216,
		SocketErrorSocketNotSupported = 217,
		SocketErrorOperationNotSupported = 218,
		SocketErrorProtocolFamilyNotSupported = 219,
		SocketErrorAddressFamilyNotSupported = 220,
		SocketErrorAddressAlreadyInUse = 221,
		SocketErrorAddressNotAvailable = 222,
		SocketErrorNetworkDown = 223,
		SocketErrorNetworkUnreachable = 224,
		SocketErrorNetworkReset = 225,
		SocketErrorConnectionAborted = 226,
		SocketErrorConnectionReset = 227,
		SocketErrorNoBufferSpaceAvailable = 228,
		SocketErrorIsConnected = 229,
		SocketErrorNotConnected = 230,
		SocketErrorShutdown = 231,
		SocketErrorTimedOut = 232,
		SocketErrorConnectionRefused = 234,
		SocketErrorHostDown = 235,
		SocketErrorHostUnreachable = 236,
		SocketErrorProcessLimit = 237,
		SocketErrorSystemNotReady = 238,
		SocketErrorVersionNotSupported = 239,
		SocketErrorNotInitialized = 240,
		SocketErrorDisconnecting = 241,
		SocketErrorTypeNotFound = 242,
		SocketErrorHostNotFound = 243,
		SocketErrorTryAgain = 244,
		SocketErrorNoRecovery = 245,
		SocketErrorNoData = 246,
		SocketErrorUnknown = byte.MaxValue,
        // members the BackEndDataObjects code (022/084) uses
        CustomDnsTraceServerAddress = 247,
        CustomServerRecord = 248
    }
}
