/*
 * Wraps a single search target string with value equality. The default value, Invalid, has a null
 * target, and ToString recognizes it through ==, which delegates to Equals.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
	internal struct SearchRequest
	{
		public static readonly SearchRequest Invalid;

		public string SearchTarget { get; private set; }

		public SearchRequest(string searchTarget)
		{
			SearchTarget = searchTarget;
		}

		public string GetValue()
		{
			return SearchTarget;
		}

		public static bool operator ==(SearchRequest r1, SearchRequest r2)
		{
			return r1.Equals(r2);
		}

		public static bool operator !=(SearchRequest r1, SearchRequest r2)
		{
			return !r1.Equals(r2);
		}

		#region Overrides
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != this.GetType())
			{
				return false;
			}

			SearchRequest searchRequest = (SearchRequest)obj;
			// The comparison is ordinal, so two requests match only when their targets are
			// identical character for character or both null.
			return string.Equals(searchRequest.SearchTarget, SearchTarget);
		}

		public override int GetHashCode()
		{
			return SearchTarget == null ? 0 : SearchTarget.GetHashCode();
		}

		public override string ToString()
		{
			if (this == SearchRequest.Invalid)
			{
				return $"[<invalid-search-request>]";
			}

			return $"[search:{SearchTarget}]";
		}
		#endregion
	}
}
