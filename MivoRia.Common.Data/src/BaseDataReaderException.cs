/*
 * Exception raised by the data reader, such as when ReadFile runs with no input name; each
 * constructor hands its arguments to System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	[Serializable]
	public class BaseDataReaderException : System.Exception
	{
		public BaseDataReaderException()
		{
		}

		public BaseDataReaderException(string msg)
			: base(msg)
		{
		}

		public BaseDataReaderException(string msg, Exception innerEx)
			: base(msg, innerEx)
		{
		}

		protected BaseDataReaderException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
