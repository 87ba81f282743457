/*
 * Bit flags for a content zone rule; Request | Referrer is 3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[Flags]
public enum AvailableContentZoneRuleFlags
{
None = 0,
Request = 1, 
Referrer = 2
}
}
