/*
 * Regex and CaseInsensitive are separate bits, so together they give 3.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[Flags]
public enum AvailableContentZoneRuleMatchModifer
{
None = 0,
Regex = 1, 
CaseInsensitive = 2
}
}
