using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;
using System;
using System.Net;
using System.Net.Sockets;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
{
    /// <summary>
    /// Builds a base URL from a bare IP address, an absolute URI, or a host[:port] string. The
    /// given path replaces any path the input carried, and the scheme is http unless the input is
    /// an absolute URI.
    /// </summary>
    internal class CoreServersUrlFormatter : ICoreServersUrlFormatter
    {
        public Uri MakeEndpointBaseUrl(string hostOrBaseUrl, string path)
        {
            Uri resultUri = null;
            string hostString = null;
            // Default Http scheme is for local self-serving HTTP
            string scheme = "http";
            InternetPort port = InternetPort.Invalid;
            if (IPAddress.TryParse(hostOrBaseUrl, out IPAddress hostIP))
            {
                hostString = hostIP.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{hostIP}]" : hostIP.ToString();
                if (hostIP.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // Possibility that the value is an informal IPv6 with : port or something else appended
                    // Keep only the text from the closing bracket on; a port can only follow it
                    var bracketIndex = hostOrBaseUrl.LastIndexOf(']');
                    var normalized = bracketIndex >= 0 ? hostOrBaseUrl.Substring(bracketIndex) : string.Empty;
                    // Example: "[::1]:8080" parses as ::1. Keeping the text from "]" on leaves "]:8080", and
                    // its last colon yields port 8080.
                    var colonIndex = normalized.LastIndexOf(':');
                    if (colonIndex > 0)
                    {
                        string portPart = normalized.Substring(colonIndex + 1);
                        if (int.TryParse(portPart, out int portVal)) port = new InternetPort(portVal);
                    }   // end if
                }   // end if
            }
            else
            {
                // A bare "name:8080" can parse as an absolute URI with scheme "name" and no host.
                // The host check sends such input to the colon split below.
                if (Uri.TryCreate(hostOrBaseUrl, UriKind.Absolute, out Uri hostBaseUri) && hostBaseUri.IsAbsoluteUri && !string.IsNullOrEmpty(hostBaseUri.Scheme) && !string.IsNullOrEmpty(hostBaseUri.Host))
                {
                    // Happens if the incoming string this method received is an absolute URI itself
                    hostString = hostBaseUri.Host;
                    scheme = hostBaseUri.Scheme;
                    if (!hostBaseUri.IsDefaultPort) port = new InternetPort(hostBaseUri.Port);
                }
                else
                {
                    // If it's not an absolute URI but includes a host:port pair at the end, that must be the case:
                    var colonIndex = hostOrBaseUrl.LastIndexOf(':');
                    // A colon at index 0 is not treated as a port separator, so the whole string
                    // becomes the host.
                    if (colonIndex > 0)
                    {
                        hostString = hostOrBaseUrl.Remove(colonIndex);
                        string portPart = hostOrBaseUrl.Substring(colonIndex + 1);
                        if (int.TryParse(portPart, out int portVal)) port = new InternetPort(portVal);
                    }
                    else
                    {
                        // It's not a valid IP instance, not an absolute URI, and does not contain a port specification - wholly unknown type
                        hostString = hostOrBaseUrl;
                    }   // end if
                }   // end if
            }   // end if

            var uriBuilder = new UriBuilder
            {
                Scheme = scheme,
                Host = hostString,
                Path = path,
                // (int) enum conversion is ok
                Port = port == InternetPort.Invalid ? -1 : (int) port
            };

            resultUri = uriBuilder.Uri;

            return resultUri;
        }   // end method MakeEndpointBaseUrl ()
    }   // end class CoreServersUrlFormatter ()
}   // end namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
