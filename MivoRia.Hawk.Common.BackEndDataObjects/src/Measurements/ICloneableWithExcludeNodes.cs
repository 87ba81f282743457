/*
 * Clone variant taking a dictionary of node ids to exclude from the copy.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface ICloneableWithExcludeNodes
	{
		Object Clone(IDictionary<short, bool> dictionaryExcludeNodeIds);
	}
}
