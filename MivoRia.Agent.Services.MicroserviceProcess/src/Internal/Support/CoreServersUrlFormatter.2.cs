#nullable enable

using System;
using System.Net;
using System.Net.Sockets;

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Support;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Support
{
	internal class CoreServersUrlFormatter : ICoreServersUrlFormatter
	{
		/// <summary>
		/// Parses a bare IPv4/IPv6 address, an absolute URL, or "host:port" into scheme, host and
		/// port, then joins them with the path. The scheme falls back to "http" unless a full URL
		/// supplies one.
		/// </summary>
		public Uri MakeEndpointBaseUrl( string hostOrBaseUrl, string path )
		{
			Uri? result = null;
			string?        host   = null;
			      string   scheme = /* default */ "http";
			InternetPort port   = InternetPort.Invalid;

			// Handle bare IP address, IPv6 addresses get bracketed
			int lastColonPos;
			if ( IPAddress.TryParse( hostOrBaseUrl, out IPAddress? ipAddress ) )
			{
				host = ipAddress.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{ipAddress}]" : ipAddress.ToString();
				if ( ipAddress.AddressFamily == AddressFamily.InterNetworkV6 )
				{
					// Check for port after the IPv6 address
					string remainder = hostOrBaseUrl.LastIndexOf( ']' ) >= 0 ? hostOrBaseUrl.Substring( hostOrBaseUrl.LastIndexOf( ']' ) ) : string.Empty;
					// Only the text from the closing bracket on can hold a port, so
					// for "[::1]:8080" the search runs over "]:8080" and yields 8080.
					lastColonPos = remainder.LastIndexOf( ':' );
					if ( lastColonPos > 0 )
					{
						string portString = remainder.Substring( lastColonPos + 1 );
						if ( int.TryParse( portString, out int portInt ) )
							port = new InternetPort( portInt );
					}
				}
			}
			else
			{
				// Check for full URL
				if ( Uri.TryCreate( hostOrBaseUrl, UriKind.Absolute, out Uri? u ) && u.IsAbsoluteUri && !string.IsNullOrEmpty( u.Scheme ) && !string.IsNullOrEmpty( u.Host ) )
				{
					host   = u.Host;
					scheme = u.Scheme;
					// A port that only repeats the scheme default is left unset so UriBuilder
					// restores it from the scheme.
					if ( !u.IsDefaultPort ) port = new InternetPort( u.Port );
				}
				else // Check for port in the format host:port
				{
					lastColonPos = hostOrBaseUrl.LastIndexOf( ':' );
					if ( lastColonPos > 0 // NOT 0 : Protect against _invalid_ case where hostOrBaseUrl starts with ':'
					 )
					{
						// Everything before the last colon is the host: "srv:8443" gives host
						// "srv" and port 8443. A non-numeric tail leaves the port unset but is
						// still cut from the host.
						host = hostOrBaseUrl.Remove( lastColonPos );
						string portStr = hostOrBaseUrl.Substring( lastColonPos + 1 ); // +1 to skip ':'. If this returns an empty string it doesn't really matter.

						// hostOrBaseUrl is probably poorly formatted _if_ TryParse fails : it's all assumed host anyway but may not trigger exception block
						if ( int.TryParse( portStr, out int p ) ) port = new InternetPort( p );
					}
					else // Default to hostOrBaseUrl as host
						 host = hostOrBaseUrl;
				}
			}

			var baseUrl = new UriBuilder()
			              {
			                  Scheme = scheme
			                , Host   = host!
			                , Path   = path
			                , Port   = port == InternetPort.Invalid ? // Just let UriBuilder choose from the scheme if this is the case
			                           -1 // NOT InternetPort.Invalid, which is only a sentinel to indicate the port wasn't specified.
			                         : (int) port
			                };

			// UriBuilder.Uri throws UriFormatException when the host or port cannot form a valid
			// URI.
			result = baseUrl.Uri;
			return result;
		 }
	 }
}
