/*
 * Declares a serializable exception derived from BaseDataFileException; ReflectionDataFile throws
 * it when a class cannot be found or lacks a default constructor, and wraps other load failures in
 * it.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Exceptions reported by the ReflectionDataFile.
	/// </summary>
	[Serializable()]
	public class ReflectionDataFileException : BaseDataFileException
	{
		#region Constructors (3)

		public ReflectionDataFileException() : base() { }
		public ReflectionDataFileException( string msg ) : base( msg ) { }
		public ReflectionDataFileException( string msg, Exception innerEx ) : base( msg, innerEx ) { }
		protected ReflectionDataFileException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		#endregion Constructors
	}
}
