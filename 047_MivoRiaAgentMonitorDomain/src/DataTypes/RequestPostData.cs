namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct RequestPostData
	{
		/// <summary>
		/// The default instance carries a null body, so ToString returns null.
		/// </summary>
		public static readonly RequestPostData Invalid;

		private string _value;

		public RequestPostData(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}

	}

}
