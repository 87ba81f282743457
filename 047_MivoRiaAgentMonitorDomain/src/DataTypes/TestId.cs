/*
 * Wraps a numeric test id as a long. A type code field is always zero.
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{

	public struct TestId 
	{
		public static readonly TestId Invalid;

		private long _value;
		private int _idType;

		public TestId(long value)
		{
			_value = value;
			_idType = default(int);
		}

		public override string ToString()
		{
			// The type part is fixed text, so id 42 prints as "[id=42 test-type=<unknown>]".
			return string.Concat(new object[]
			{
				"[id=",
				_value,
				" test-type=",
				"<unknown>",
				"]"
			});
		}


	}

}
