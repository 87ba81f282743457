/*
 * Untyped data element value, settable through the property or SetValue, and readable, writable,
 * cloneable and randomizable through the shared contracts.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface IDataElementValue : IBinaryReaderWriter, IJsonReaderWriter, ICloneable, IRandomize
	{
		object Value { get; set; }

		void SetValue(object value);
	}
}
