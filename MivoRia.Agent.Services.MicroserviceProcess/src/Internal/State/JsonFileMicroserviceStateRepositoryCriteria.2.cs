/*
 * Wraps a non-blank string key as repository criteria, exposing it as Expression with Context
 * always null. A null key throws ArgumentNullException, and an empty or all-whitespace key throws
 * ArgumentOutOfRangeException.
 */
#nullable enable
using System;
using System.Collections.Generic;

using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Storage;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.State
{
	internal class JsonFileMicroserviceStateRepositoryCriteria : IRepositoryCriteria<string>
	{
		#pragma warning disable 1591
		public JsonFileMicroserviceStateRepositoryCriteria( string key )
		 {
			if ( (object? )key == null ) throw new ArgumentNullException( "key"                                     );
			if ( string.IsNullOrWhiteSpace( key ) ) throw new ArgumentOutOfRangeException( "key", "string is empty or all whitespace" );

			Expression = key;
		 }
		#pragma warning restore 1591

		public IReadOnlyDictionary<object, object>? Context => null;

		public string Expression {get;}
	 }
}
