/*
 * Adds a benchmark index id, returning a bool result for the add.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasBenchmarkIndex
	{
		bool AddBenchmarkIndexId(int id);
	}
}
