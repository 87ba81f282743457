using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Stored as a byte, so no more than eight flags fit.
	/// </summary>
	[Flags]
	public enum AvailableEndpointTestBitFlags : byte
	{
		None = 0,
		TcpTraceRouteFallbackToIcmp = 1,
        // members the BackEndDataObjects code (022/084) uses
        BigObject = 2
    }
}
