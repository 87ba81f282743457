/*
 * Bit flags an IMiniHarEntry carries; IsRoot | IsHttps gives 5.
 */
using System;
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
	[Flags()]
	public enum MiniHarEntryFlags
	{
		None = 0,
		IsRoot = 1,
		IsBlockingScript = 2,
		IsHttps = 4
	}
}
