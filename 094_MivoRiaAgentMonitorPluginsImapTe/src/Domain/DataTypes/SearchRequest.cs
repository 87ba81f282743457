/*
 * Wraps the target text of a mailbox search. The default value serves as the Invalid marker, and
 * equality rests on SearchTarget alone.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
    internal struct SearchRequest
    {
        public static readonly SearchRequest Invalid = new SearchRequest();
        public string SearchTarget { get;private set; }

        public SearchRequest(string searchTarget)
        {
            this.SearchTarget = searchTarget;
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

        public override bool Equals(Object obj)
        {
            // Uses an ordinal string comparison. Two null targets are equal, so any request with a
            // null target equals Invalid.
            return ((obj != null) && (obj.GetType() == this.GetType())) ? (string.Equals(((SearchRequest)obj).SearchTarget, this.SearchTarget)) : false;
        }

        public override int GetHashCode()
        {
            return (this.SearchTarget == null ? 0 : this.SearchTarget.GetHashCode());
        }

        public override string ToString()
        {
            // Any request equal to Invalid, including one built with a null target, prints the
            // fixed marker.
            return (this == Invalid) ?
                "[<invalid-search-request>]" :
                string.Format("[search:{0}]", this.SearchTarget);

        }
    }
}
