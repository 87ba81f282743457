/*
 * Read access to a feeder's tests keyed by long id: a count, the whole dictionary and lookup of a
 * single test.
 */
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederTestJob
	{
		int CountDictionary { get; }

		IDictionary<long, IFeederTest> GetDictionaryData();
		IFeederTest GetTest(long testId);
	}
}
