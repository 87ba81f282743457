/*
 * Monitor groups as combinable bits, with no zero member; for example, Browser | Http is 5.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	[Flags]
	public enum AvailableEnterpriseMonitorSet
	{
		Browser = 1,
		Emulated = 2,
		Http = 4,
		NetWork = 8,
		FtpSsh = 0x10
	}
}
