/*
 * One metric entry of a waterfall: a name, start time, load time and error flag, placed by
 * settable connection and waterfall indexes, and readable, writable, cloneable and randomizable
 * through the shared I/O contracts.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ITestWaterfallMetric : IBinaryReaderWriter, IJsonReaderWriter, IMonitorHeaderContentFooter, IRandomize, ICloneable
	{
		short ConnectionIndex { get; set; }
		bool IsError { get; }
		int LoadTimeMSec { get; }
		string Name { get; set; }
		int StartTimeMSec { get; set; }
		ushort WaterfallIndex { get; set; }
	}
}
