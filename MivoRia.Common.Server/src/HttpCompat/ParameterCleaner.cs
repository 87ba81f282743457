using System;
using System.Globalization;

namespace MivoRia.Common.Server.HttpCompat
{
	/// <summary>
	/// Reads query parameters and converts them with a caller-supplied function, wrapping any
	/// conversion failure in ParameterCleanerException.
	/// </summary>
	public class ParameterCleaner<TReq, TResp>
		where TReq : IHttpRequestAdapter
		where TResp : IHttpResponseAdapter
	{
		HttpRequest<TReq> _request;

		public ParameterCleaner(HttpContext<TReq, TResp> context)
			: this(context.Request)
		{ }

		public ParameterCleaner(HttpRequest<TReq> request)
		{
			this._request = request;
		}


		/// <summary>
		/// Cleans a string value from the querystring.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="cleaner">Function that converts the raw querystring value</param>
		/// <param name="defaultValue">The default value if querystring parameter not found</param>
		public T Clean<T>(string name, MivoRia.Common.Core.Web.ParameterCleaner.CleanerDelegate<T> cleaner, T defaultValue, string userFriendlyName = null)
		{
			string value = this._request.GetQueryParameterValue(name);

			// Both a missing parameter and an empty one, such as "?id=", return the default
			// without calling the cleaner.
			if (String.IsNullOrEmpty(value))
			{
				return defaultValue;
			}
			else
			{
				try
				{
					return cleaner(value);

				}
				catch (Exception exception)
				{
					// The raw value is put into the message, e.g. "Invalid page (abc)";
					// userFriendlyName replaces the parameter name when given.
					throw new Core.Web.ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "Invalid {0} ({1})", userFriendlyName ?? name, value), exception);
				}

			}
		}

		/// <summary>
		/// Cleans a string value from the querystring.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="cleaner">Function that converts the raw querystring value</param>
		public T CleanRequired<T>(string name, MivoRia.Common.Core.Web.ParameterCleaner.CleanerDelegate<T> cleaner, string userFriendlyName = null)
		{
			string value = this._request.GetQueryParameterValue(name);

			// Only a missing parameter counts as absent here; an empty value is passed to the
			// cleaner.
			if (value == null)
				throw new Core.Web.ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "{0} is required", userFriendlyName ?? name));
			try
			{
				return cleaner(value);
			}
			catch (Exception exception)
			{
				throw new Core.Web.ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "Invalid {0} ({1})", userFriendlyName ?? name, value), exception);
			}
		}
	}
}
