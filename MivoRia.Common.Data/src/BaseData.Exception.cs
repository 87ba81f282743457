/*
 * Exception thrown by BaseData operations, such as Validate's type mismatch, with the standard
 * message, inner and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	[Serializable()]
	public class BaseDataException : Exception
	{
		public BaseDataException() : base() {}
		public BaseDataException(string msg) : base(msg) {}
		public BaseDataException(string msg, Exception innerEx) : base(msg, innerEx) {}
		protected BaseDataException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
