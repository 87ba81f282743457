/*
 * Carries a Results object as the payload of an event.
 */
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public class ResultsEventArgs : EventArgs
	{
		private Results _results;
		public Results ResultsObject => _results;

		public ResultsEventArgs(Results results)
		{
			_results = results;
		}
	}
}
