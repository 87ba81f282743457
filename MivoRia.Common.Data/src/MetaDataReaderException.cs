/*
 * Declares a serializable exception derived from BaseDataReaderException; MetaDataReader throws it
 * from Load when no usable fields are set, and the constructors only pass their arguments to the
 * base.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// MetaData reader exceptions reported by the MetaDataReader.
	/// </summary>
	[Serializable()]
	public class MetaDataReaderException : BaseDataReaderException
	{
		#region Constructors (3)

		public MetaDataReaderException() : base() { }
		public MetaDataReaderException( string msg ) : base( msg ) { }
		public MetaDataReaderException( string msg, Exception innerEx ) : base( msg, innerEx ) { }
		protected MetaDataReaderException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		#endregion Constructors
	}
}
