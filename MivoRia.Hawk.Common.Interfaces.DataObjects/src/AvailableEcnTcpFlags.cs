/*
 * TCP header flags, valued in header bit order, so Syn | Acknowledgement is 18.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableEcnTcpFlags
	{
		Fin = 1,
		Syn = 2,
		Reset = 4,
		Push = 8,
		Acknowledgement = 16,
		Urgent = 32,
		EcnEcho = 64,
		CongestionWindowReduced = 128,
		AccurateEcn = 256
	}
}
