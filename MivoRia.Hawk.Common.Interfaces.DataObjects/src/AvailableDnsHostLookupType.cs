/*
 * Two ways to look up a DNS host; Bind is 0, so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDnsHostLookupType
	{
		Bind,
		NSID
	}
}
