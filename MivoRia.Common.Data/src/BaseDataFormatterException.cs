/*
 * Exception for BaseDataFormatter failures, offering the usual parameterless, message,
 * inner-exception and serialization constructors available to callers.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	[Serializable()]
	public class BaseDataFormatterException : Exception
	{
		public BaseDataFormatterException() : base() {}
		public BaseDataFormatterException(string msg) : base(msg) {}
		public BaseDataFormatterException(string msg, Exception innerEx) : base(msg, innerEx) {}
		protected BaseDataFormatterException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
