/*
 * Wraps request body text in a value type with value equality on the string. Invalid is the
 * default instance, so it equals new RequestPostData(null).
 */
namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
	public struct RequestPostData
	{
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

		/// <summary>
		/// The string == operator compares ordinally, and two null values are equal.
		/// </summary>
		public static bool operator ==(RequestPostData left, RequestPostData right) => left._value == right._value;
		public static bool operator !=(RequestPostData left, RequestPostData right) => !(left == right);
		public override bool Equals(object obj) => obj is RequestPostData other && this == other;
		/// <summary>
		/// A null value hashes to 0, matching Invalid.
		/// </summary>
		public override int GetHashCode() => _value?.GetHashCode() ?? 0;

	}

}
