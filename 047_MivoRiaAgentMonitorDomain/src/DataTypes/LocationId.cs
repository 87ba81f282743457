/*
 * Holds a long location key, exposed read-only through Value.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes {
	public struct LocationId {
		public long Value { get; private set; }
	}

}
