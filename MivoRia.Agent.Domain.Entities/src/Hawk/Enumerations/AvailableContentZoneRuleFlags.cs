/*
 * Bit flags for content zone rules; members combine, e.g. Request | Referrer is 3, and None is the
 * empty set.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	[Flags]
	public enum AvailableContentZoneRuleFlags {
		None = 0,
		Request = 1,
		Referrer = 2
	}
}
