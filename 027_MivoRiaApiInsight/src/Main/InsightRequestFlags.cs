/*
 * Bit flags that choose which insight values a request asks for. Several members are masks over
 * ranges of single bits.
 */
using System;

namespace MivoRia.Api.Insight.Main
{
	[Flags]
	public enum InsightRequestFlags
	{
		None								= 0,

		ServerProcessingTime				= 0x1 << 0,

		ProcessCpuUsage						= 0x1 << 1,
		ProcessMemoryUsage					= 0x1 << 2,
		/// <summary>
		/// 0x7 &amp; ~0x1 = 0x6, which covers CPU and memory usage.
		/// </summary>
		ProcessAnyNonStatic					= 0x7 & ~0x1,

		MachineCpuUsage						= 0x1 << 3,
		MachineMemoryUsage					= 0x1 << 4,
		MachineAnyNonStatic					= 0x1F & ~0x7,

		DriveUsage							= 0x1 << 5,

		ProcessName							= 0x1 << 6,
		ProcessVersion						= 0x1 << 7,
		ProcessUpTime						= 0x1 << 8,
		ProcessUserName						= 0x1 << 9,
		ProcessIsBuildTypeRelease			= 0x1 << 10,
		/// <summary>
		/// 0x7FF &amp; ~0x3F = 0x7C0, which covers bits 6 through 10.
		/// </summary>
		ProcessAnyStatic					= 0x7FF & ~0x3F,

		MachineName							= 0x1 << 11,
		MachineOSName						= 0x1 << 12,
		MachineProcessorCount				= 0x1 << 13,
		MachineUpTime						= 0x1 << 14,
		MachineAnyStatic					= 0x7FFF & ~0x7FF,

		Custom								= 0x1 << 15,

		/// <summary>
		/// Sets bits 0 to 15, which covers every single flag, including Custom.
		/// </summary>
		All									= 0xFFFF,
	}
}
