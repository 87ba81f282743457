/*
 * Declares a serializable exception derived directly from Exception; its four constructors only
 * forward a message, an inner exception or serialization data to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// LogicNode exceptions reported by the LogicNodeCollection.
	/// </summary>
	[Serializable()]
	public class LogicNodeException : Exception
	{
		#region Constructors (3)

		public LogicNodeException() : base() { }
		public LogicNodeException( string msg ) : base( msg ) { }
		public LogicNodeException( string msg, Exception innerEx ) : base( msg, innerEx ) { }
		protected LogicNodeException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		#endregion Constructors
	}
}
