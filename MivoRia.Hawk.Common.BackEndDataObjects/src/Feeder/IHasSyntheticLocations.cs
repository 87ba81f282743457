/*
 * Adds synthetic location ids (short) and location group ids (int) with bool results, plus a
 * schedule-specific flag.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasSyntheticLocations
	{
		bool AddSyntheticLocationId(short id);
		bool AddSyntheticLocationGroupId(int id);

		bool UtilizeScheduleSettingSpecific { get; }
	}
}
