/*
 * Wraps a client identifier string in its own value type; Invalid, the default, holds null.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct ClientIdentifier
	{
		public static readonly ClientIdentifier Invalid;

		private string _value;

		public ClientIdentifier(string value)
		{
			_value = value;
		}
		public override string ToString()
		{
			return _value;
		}
	}
}
