/*
 * Writes an object into, and reads it from, a byte-keyed dictionary of JsonObject values, with
 * reads given a test version byte.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederSyntheticNodeTestByteDictionaryReaderWriter
	{
		void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer);
		void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest);
	}
}
