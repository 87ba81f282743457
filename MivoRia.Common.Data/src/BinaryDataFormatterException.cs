/*
 * Exception for the binary data formatter; it derives from BaseDataFormatterException, so handlers
 * for formatter errors catch it too.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	[Serializable]
	public class BinaryDataFormatterException : BaseDataFormatterException
	{
		public BinaryDataFormatterException()
		{
		}

		public BinaryDataFormatterException(string msg)
			: base(msg)
		{
		}

		public BinaryDataFormatterException(string msg, Exception innerEx)
			: base(msg, innerEx)
		{
		}

		protected BinaryDataFormatterException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
