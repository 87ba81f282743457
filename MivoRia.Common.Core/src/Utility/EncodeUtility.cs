using HtmlEncode = System.Web.HttpUtility;

namespace MivoRia.Common.Core.Utility
{
	public static class EncodeUtility
	{
		public static string HtmlEncodeWithoutSingleQuote(string value)
		{
			value = HtmlEncode.HtmlEncode(value);
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// HttpUtility encodes the apostrophe as &#39;. Here it is turned back into a literal
			// quote, while <, >, & and " stay encoded.
			return value.Replace("&#39;", "'");
		}
	}
}
