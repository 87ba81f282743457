/*
 * Finds the proxy for a destination by asking an external PAC evaluator. The constructor takes one
 * transport from the factory and every GetProxy call reuses it; GetProxy turns both URLs into an
 * HTTP-style GET line, sends it as ASCII bytes, and hands the decoded reply to
 * ProcessProxyResponse, which reads only the first directive of the body. A null result covers
 * DIRECT, unknown directives and rejected proxy values, since the base error hooks do nothing.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    public class PacProcessor : IPacProcessor
    {
        protected IPacProcessorTransport Transport { get; }
        private string ProxyServerResponseKeyword = "PROXY";

        private static readonly Regex RegexStartWithHttpOrHttps =
            new Regex(@"^https?://", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public PacProcessor(IPacProcessorTransportFactory transportFactory)
        {
            Transport = transportFactory.Create();
        }

        public virtual Uri GetProxy(Uri destination, Uri pacUrl)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("Null destination specified!");
            }

            if (pacUrl == null)
            {
                throw new ArgumentNullException("Null pacUrl specified!");
            }

            Uri proxyUri = null;
            string request = $"GET /pacprocessor?location={EscapeQueryValue(pacUrl.AbsoluteUri)}&url={EscapeQueryValue(destination.AbsoluteUri)}\r\n\r\n";
            byte[] requestBytes = Encoding.ASCII.GetBytes(request);
            byte[] responseBytes = Transport.CallProcessor(requestBytes);
            if (responseBytes != null && responseBytes.Length > 0)
            {
                string response = Encoding.ASCII.GetString(responseBytes, 0, responseBytes.Length);
                proxyUri = ProcessProxyResponse(response);
            }
            else
            {
                // An empty reply, such as a connection closed without an answer, is thrown as an
                // error rather than treated as a direct connection.
                throw new InvalidOperationException("Null or empty PAC processor response!");
            }

            return proxyUri;
        }

        /// <summary>
        /// Escapes only the characters that split or end the query, so a plain URL reaches the
        /// evaluator as it is.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value.Replace("&", "%26").Replace("#", "%23");
        }

        protected virtual Uri ProcessProxyResponse(string response)
        {
            Uri proxyUri = null;

            // allowing for other responses that we do not know of
            string[] fields = response.Split(new string[] {"\r\n\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length > 1)
            {
                string body = fields[1].Trim();
                string[] bodyFields = body.Split(';');
                string firstField = bodyFields[0].Trim();

                if (firstField.StartsWith(ProxyServerResponseKeyword, StringComparison.Ordinal))
                {
                    string proxyData = firstField.Remove(0, ProxyServerResponseKeyword.Length).Trim();

                    if (!string.IsNullOrEmpty(proxyData))
                    {
                        //  PAC specification mandates proxy to be plain and direct address/host or 'DIRECT'.  We reject otherwise
                        if (RegexStartWithHttpOrHttps.Match(proxyData).Success)
                        {
                            HandleBadPacProcessorResponse("Got unexpected URL scheme in the address/host from pacprocessor", null);
                        }
                        else
                        {
                            try
                            {
                                // Prefixing the http scheme lets a bare host:port parse as an
                                // absolute URI; a malformed value goes to the error hook and
                                // leaves the result null.
                                proxyUri = new Uri(Uri.UriSchemeHttp + Uri.SchemeDelimiter + proxyData);
                            }
                            catch (UriFormatException e)
                            {
                                HandleBadPacProcessorResponse("Got bad response from pacprocessor.js: " + response, e);
                            }
                        }
                    }
                }
            }

            return proxyUri;
        }

        protected virtual void HandleBadPacProcessorResponse(string msg, Exception e)
        {
        }

        protected virtual void HandlePacProcessorTransportMissing()
        {
        }

        protected virtual void HandlePacProcessorTransport_ThrewException(string msg, Exception e)
        {
        }
    }
}
