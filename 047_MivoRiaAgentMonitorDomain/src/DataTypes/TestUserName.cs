/*
 * Wraps a test user name string; ToString returns it unchanged.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct TestUserName
	{
		public static readonly TestUserName Invalid;

		private string _value;

		public TestUserName(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}

	}
}
