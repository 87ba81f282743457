/*
 * Content filter codes for chart tests, fixed explicitly; no member has 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableChartTestContentFilter
{
None = 0,
Host = 1,
Zone = 2,
GlimpseSiteRaw = 4,
Request = 5
}
}
