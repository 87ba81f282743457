/*
 * Exception for BaseDataFile failures, offering the usual parameterless, message, inner-exception
 * and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	[Serializable()]
	public class BaseDataFileException : Exception
	{
		public BaseDataFileException() : base() {}
		public BaseDataFileException(string msg) : base(msg) {}
		public BaseDataFileException(string msg, Exception innerEx) : base(msg, innerEx) {}
		protected BaseDataFileException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
