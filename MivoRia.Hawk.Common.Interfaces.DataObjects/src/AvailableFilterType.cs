/*
 * Filter scopes with gaps in their numbering; None is 0, so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableFilterType
	{
		None = 0,
		System = 5,
		Reseller = 16,
		Client = 17,
		Division = 18
	}
}
