/*
 * Says whether DNS comes from DHCP or from an override; DefaultDHCP is 0, so it is the default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDnsSetting
	{
		DefaultDHCP,
		Override
	}
}
