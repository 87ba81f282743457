/*
 * String-keyed counterpart of the byte-keyed reader-writer; reads likewise take a test version
 * byte.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IFeederSyntheticNodeTestDictionaryReaderWriter
	{
		void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer);
		void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest);
	}
}
