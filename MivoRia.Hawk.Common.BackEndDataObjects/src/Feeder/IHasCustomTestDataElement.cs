/*
 * Adds custom test data element ids with a bool result, plus a specific-setting flag.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasCustomTestDataElement
	{
		bool UtilizeCustomTestDataSettingSpecific { get; }

		bool AddCustomTestDataElementId(int id);
	}
}
