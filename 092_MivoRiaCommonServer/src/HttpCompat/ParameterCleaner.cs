using MivoRia.Common.Core.Web;
using System;
using System.Globalization;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Cleans specified query parameters and returns the clean value to the caller in its specified type.
    /// </summary>
    /// <typeparam name="TReq">Type of supporting IHttpRequestAdapter.</typeparam>
    /// <typeparam name="TResp">Type of supporting IHttpResposneAdapter.</typeparam>
    public class ParameterCleaner<TReq, TResp> 
        where TReq : IHttpRequestAdapter
        where TResp : IHttpResponseAdapter
    {
        private HttpRequest<TReq> _request;

        /// <summary>
        /// Initializes a ParameterCleaner.
        /// </summary>
        /// <param name="context">HTTP context including both a request and response.</param>
        public ParameterCleaner(HttpContext<TReq, TResp> context) : this(context.Request)
        {
        }

        /// <summary>
        /// Initializes a ParameterCleaner.
        /// </summary>
        /// <param name="request">HTTP request.</param>
        public ParameterCleaner(HttpRequest<TReq> request)
        {
            _request = request;
        }

        /// <summary>
        /// Cleans a named HTTP query parameter and returns the requested typed parameter. Suitable for cleaning/type-casting optional
        /// parameters.
        /// </summary>
        /// <typeparam name="T">Type of parameter.</typeparam>
        /// <param name="name">Name of the query-string parameter.</param>
        /// <param name="cleaner">Cleaner to use to clean the parameter.</param>
        /// <param name="defaultValue">Fallback value if the specified query parameter is not found.</param>
        /// <param name="userFriendlyName">Optional user-friendly name for the parameter.</param>
        /// <returns>Cleaned, type-safe parameter.</returns>
        public T Clean<T>(string name, ParameterCleaner.CleanerDelegate<T> cleaner, T defaultValue, string userFriendlyName = null)
        {
            var rawParameter = _request.GetQueryParameterValue(name);

            // An empty value, as in "?id=", is treated like a missing one and returns the default
            // without calling the cleaner.
            if (string.IsNullOrEmpty(rawParameter)) return defaultValue;

            // Any cleaner failure is wrapped, and the raw value is kept in the message, for
            // example "Invalid page (abc)".
            try { return cleaner(rawParameter); } catch (Exception ex) { throw new ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "Invalid {0} ({1})", userFriendlyName == null ? name : userFriendlyName, rawParameter), ex); }
        }

        /// <summary>
        /// Cleans a named HTTP query parameter and returns the requested typed parameter. Suitable for cleaning/type-casting required
        /// parameters.
        /// </summary>
        /// <typeparam name="T">Type of parameter.</typeparam>
        /// <param name="name">Name of the query-string parameter.</param>
        /// <param name="cleaner">Cleaner to use to clean the parameter.</param>
        /// <param name="userFriendlyName">Optional user-friendly name for the parameter.</param>
        /// <returns>Cleaned, type-safe parameter.</returns>
        public T CleanRequired<T>(string name, ParameterCleaner.CleanerDelegate<T> cleaner, string userFriendlyName = null)
        {
            var rawParameter = _request.GetQueryParameterValue(name);

            // Only an absent parameter counts as missing. An empty string is passed to the
            // cleaner, which may reject it.
            if (null == rawParameter) throw new ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "{0} is required", userFriendlyName == null ? name : userFriendlyName));

            // The error message is built with invariant culture so it does not change with the
            // server locale.
            try { return cleaner(rawParameter); }catch(Exception ex) { throw new ParameterCleanerException(string.Format(CultureInfo.InvariantCulture, "Invalid {0} ({1})", userFriendlyName == null ? name : userFriendlyName, rawParameter), ex); }
        }
    }
}
