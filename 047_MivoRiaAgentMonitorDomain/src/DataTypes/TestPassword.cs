/*
 * Wraps a test password string; ToString returns it as is.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct TestPassword
	{
		public static readonly TestPassword Invalid;

		private string _value;

		public TestPassword(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}

	}
}
