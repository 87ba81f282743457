/*
 * Asks a PAC helper process which proxy to use for a URL by sending an HTTP-style GET through a
 * platform transport and parsing the reply. The transport is created once from the factory in the
 * constructor and reused for every call. GetProxy sends the PAC URL and destination as ASCII query
 * values and hands any non-empty reply to ProcessProxyResponse. That method returns an http Uri
 * for a PROXY answer and null otherwise. Rejected answers also pass through the virtual
 * HandleBadPacProcessorResponse, which does nothing here.
 */
using System;
using System.Text;
using MivoRia.Agent.Foundation.Proxy.Interfaces;

namespace MivoRia.Agent.Foundation.Proxy
{
    internal class NodeJsPacProcessor : IPacProcessor
    {
        private const string Cr = "\n";          // Line feed (LF) - Unix
        private const string CrLf = "\r\n";      // Carriage return and line feed (CRLF) - Windows
        private const string HttpScheme = "http://";
        private const string HttpsScheme = "https://";
        private const string ProxyServerResponseKeyword = "PROXY";

        protected IPacProcessorTransport Transport { get; }

        public NodeJsPacProcessor(IPacProcessorTransportFactory transportFactory)
        {
            Transport = transportFactory.Create();
        }

        public virtual Uri GetProxy(Uri destination, Uri pacUrl)
        {
            if (destination == null)
                throw new ArgumentNullException("Null destination specified!");

            if (pacUrl == null)
                throw new ArgumentNullException("Null pacUrl specified!");

            Uri proxyUri = null;

            string request = $"GET /pacprocessor?location={EscapeQueryValue(pacUrl.AbsoluteUri)}&url={EscapeQueryValue(destination.AbsoluteUri)}{Environment.NewLine}" +
                             $"{Environment.NewLine}";

            byte[] bytes = Encoding.ASCII.GetBytes(request);
            byte[] response = Transport.CallProcessor(bytes);
            // A null or empty reply throws, while a non-empty reply without a usable PROXY answer
            // returns null.
            if (response != null && response.Length > 0)
            {
                string responseString = Encoding.ASCII.GetString(response, 0, response.Length);
                proxyUri = ProcessProxyResponse(responseString);
            }
            else
            {
                throw new InvalidOperationException("Null or empty PAC processor response!");
            }

            return proxyUri;
        }

        /// <summary>
        /// Escapes only the characters that split or end the query, so a plain URL reaches the
        /// helper as it is.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value.Replace("&", "%26").Replace("#", "%23");
        }

        protected virtual Uri ProcessProxyResponse(string response)
        {
            Uri result = null;

            // The header block ends at the first blank line, in either LF or CRLF form. split[1]
            // is the first non-empty part after it, so a reply with no blank line, or nothing
            // after one, gives null.
            string[] split = response.Split(new string[] { Cr + Cr, CrLf + CrLf }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length > 1)
            {
                // Only the first entry of a semicolon-separated list is used, so the body "PROXY
                // p:8080; DIRECT" gives "PROXY p:8080".
                string body = split[1].Trim().Split((char)0x3B /* semicolon */)[0].Trim();
                // The match is ordinal and case-sensitive, so "DIRECT" or a lowercase "proxy"
                // yields null.
                if (body.StartsWith(ProxyServerResponseKeyword, StringComparison.Ordinal))
                {
                    // "PROXY p:8080" leaves "p:8080".
                    string responseProxy = body.Remove(0, ProxyServerResponseKeyword.Length).Trim();
                    if (!string.IsNullOrEmpty(responseProxy))
                    {
                        if (responseProxy.StartsWith(HttpScheme, StringComparison.OrdinalIgnoreCase) ||
                            responseProxy.StartsWith(HttpsScheme, StringComparison.OrdinalIgnoreCase))
                        {
                            HandleBadPacProcessorResponse("Got unexpected URL scheme in the address/host from pacprocessor", null);
                        }
                        else
                        {
                            try
                            {
                                result = new Uri(Uri.UriSchemeHttp + Uri.SchemeDelimiter + responseProxy);
                            }
                            catch (UriFormatException uriFormatException)
                            {
                                HandleBadPacProcessorResponse("Got bad response from pacprocessor.js: " + response,
                                                              uriFormatException);
                            }
                        }
                    }
                }
            }


            return result;
        }

        /// <summary>
        /// Called for each rejected reply with a message and an optional cause. Since this base
        /// version does nothing, a bad reply only shows up as a null result.
        /// </summary>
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
