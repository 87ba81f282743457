/*
 * Runs one request per job through a per-instance WinHttp object, or through RequestOverride when
 * that is set, and passes the response bytes to ValidateResponseData. Headers, method and body
 * come from virtual hooks and AcquirePostData. Any failure is logged unless NoLogging is set, sent
 * to HandleException and reported as false, and the WinHttp object is closed after every run.
 */
using System;
using System.Net;
using MivoRia.Common.Core.Log;
using System.Globalization;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
    public abstract class BaseWinHttpWebRequestJob : BaseWebRequestJob
    {
        protected bool NoLogging { get; set; }
        protected WinHttp WinHttpObject
        {
            get { return this._winHttp; }
        }
        protected bool IgnoreSslFailures { get; set; }
        /// <summary>
        /// When set, this replaces the WinHttp call and receives the url, header text, method
        /// string and post data. Its result is not passed to ValidateResponseData, so the run
        /// returns true unless the delegate throws.
        /// </summary>
        public Func<string /* uri */, string /* headers */, string /* httpMethod */, byte[] /* postData */, byte[] /* responseData */> RequestOverride { get; set; }
        private WinHttp _winHttp = new WinHttp();

        protected BaseWinHttpWebRequestJob(string timeIntervalKey, string serverUrl)
            : base(timeIntervalKey, serverUrl)
        {
        }

        protected virtual string GetNextWebRequestHeaders()
        {
            return null;
        }

        protected virtual string GetJobDetails()
        {
            return string.Empty;
        }

        /// <summary>
        /// Null by default, which passes a null method string to WinHttp.Run.
        /// </summary>
        protected virtual WinHttpMethod? HttpMethod
        {
            get { return null; }
        }

        protected override bool DoWebRequest()
        {
            bool ret = true;
            ILogger log = this.NoLogging ? null : this.Log;
            string url = GetNextWebRequestUrl();
            string headers;
            byte[] responseData = null;
            try
            {
                Clear();

                // Next Web Headers
                headers = GetNextWebRequestHeaders();

                PostData = AcquirePostData(); 

                // The log is handed over only when it is a Logger; with NoLogging or any other
                // ILogger type, WinHttp gets null.
                _winHttp.Log = (log as Logger);
                string httpMethod = HttpMethod.HasValue ? WinHttp.WinHttpMethodToString(HttpMethod.Value) : null;
                if (RequestOverride == null)
                {
                    ret = _winHttp.Run(
                        url, 
                        headers,
                        httpMethod,
                        PostData,
                        IgnoreSslFailures: this.IgnoreSslFailures
                                );
                    if (ret)
                    {
                        responseData = _winHttp.ResponseDataDecompressed;
                        ret = ValidateResponseData(responseData);
                    }
                    else
                    {
                        // A failed Run becomes a WebException carrying WinHttp's error details, so
                        // it reaches the WebException handler below and is logged without a stack
                        // trace.
                        throw new WebException(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                "WinHttp - error={0}, windows_error={1}, last_method={2}",
                                _winHttp.ErrorCode,
                                _winHttp.LastError,
                                _winHttp.LastErrorMethod));
                    }
                }
                else
                {
                    responseData = RequestOverride(url, headers, httpMethod , PostData);
                }
            }
            catch (WebException ex)
            {
                log?.Warn("{0}.DoWebRequest - WebException - {1}url=\"{2}\", message=\"{3}\"",
                    this.GetType().Name,
                    GetJobDetails(),
                    url,
                    ex.Message);

                HandleException(ex);
                ret = false;
            }
            catch (Exception ex)
            {
                log?.Warn("{0}.DoWebRequest - {1} - {2}url=\"{3}\", message=\"{4}\"\r\n{5}",
                    this.GetType().Name,
                    ex.GetType().Name,
                    GetJobDetails(),
                    url,
                    ex.Message,
                    ex.StackTrace);

                HandleException(ex);
                ret = false;
            }
            finally
            {
                try
                {
                    // Errors from Close are swallowed so they cannot replace the result or the
                    // exception already handled.
                    _winHttp.Close();
                }
                catch (Exception) { }
            }

            return ret;
        }
    }
}
