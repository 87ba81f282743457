/*
 * Synthetic, valued 1, is the only member, so the default 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDivisionWideAlertType
	{
		Synthetic = 1
	}
}
