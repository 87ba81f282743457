using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.IO
{
	/// <summary>
	/// Represents an exception when creating a json object
	/// </summary>
	[Serializable]
	public class JsonObjectException : Exception
	{
		public JsonObjectException () { }

		/// <summary>
		/// Constructs a new instance of JsonObjectException.
		/// </summary>
		/// <param name="msg">Message describing the exception.</param>
		public JsonObjectException (string msg) : base (msg) { }

		/// <summary>
		/// Constructs a new instance of JsonObjectException.
		/// </summary>
		/// <param name="msg">Message describing the exception.</param>
		/// <param name="innerEx">Internal inner exception.</param>
		public JsonObjectException (string msg, Exception innerEx) : base (msg, innerEx) { }

		/// <summary>
		/// The message is the enum member name, so renaming a member changes the text callers see.
		/// </summary>
		public JsonObjectException (ErrorType errorType) : base (errorType.ToString ()) {}

		/// <summary>
		/// Needed so the exception can be rebuilt after crossing a serialization boundary, as
		/// required for types marked Serializable.
		/// </summary>
		protected JsonObjectException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}

		/// <summary>
		/// Names the kind of value that was expected or found invalid while reading; None is the
		/// zero default.
		/// </summary>
		public enum ErrorType
		{
			None,
			ExpectedStringObject,
			ExpectedIntegerObject,
			ExpectedFloatObject,
			ExpectedArrayObject,
			ExpectedDictionaryObject,
			ExpectedBooleanObject,
			ExpectedNull,
			InvalidStringObject,
			InvalidIntegerObject,
			InvalidFloatObject,
			InvalidBooleanObject,
			InvalidArraySize,
			InvalidDictionarySize,
			IsNull,
			ExpectedByteArrayObject,
			ExpectedByteDictionaryObject,
			ObjectTypeMismatch,
			ProtocolViolation,
			ValueMissing,
		}
	}
}
