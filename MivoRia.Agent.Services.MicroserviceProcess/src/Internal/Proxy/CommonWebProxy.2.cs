/*
 * Decides, for each destination URI, which proxy to use and whether to skip the proxy, based on
 * the settings held in a proxy config policy. GetProxy tries a PAC lookup first and falls back to
 * a fixed per-scheme proxy table. IsBypassed checks the bypass list and the local-host test only
 * when neither PAC nor WPAD is on. The constructor builds credentials and bypass regexes from the
 * policy and subscribes to its PropertyChanged event. After that, every policy change rebuilds the
 * credentials, and a BypassList change also rebuilds the regex list.
 */
#nullable enable

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
	/// <summary>
	/// Implementation of IWebProxy using IProxyConfigPolicy and IPacProcessor
	/// </summary>
	public class CommonWebProxy : IWebProxyNotifyCredentialChanged, IWebProxy
	{
		/// <summary>
		/// Match timeout for every bypass regex; if it is hit during matching, IsMatchInBypassList
		/// reports no match.
		/// </summary>
		private static readonly Seconds    BypassListTimeout = new Seconds( 3 );

		private IPacProcessor        _PacProcessor { get;}
		private IProxyConfigPolicy   _Policy       { get;}

		/// <summary>
		/// Replaced as a whole list rather than edited in place, so a foreach already running over
		/// the old list is not disturbed; stays empty while BypassList is empty.
		/// </summary>
		private List<Regex>          _listBypassRegexes = new List<Regex>();

		public CommonWebProxy( IProxyConfigPolicy policy, IPacProcessor pacProcessor)
		{
			_Policy           = policy;
			_PacProcessor     = pacProcessor;
			// Runs before subscribing to PropertyChanged, so a policy with only one of Username or
			// Password makes the constructor throw.
			SetCredentials();
			if ( policy.BypassList.Count > 0)
				SetListBypassRegexes( policy.BypassList);
			policy.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.ProxyConfigPolicy_PropertyChanged);
		}

		public ICredentials Credentials { get; set;}

		public virtual Uri? GetProxy( Uri destination)
		{
			Uri? proxyUri;

			// A disabled proxy returns null whatever the PAC or fixed settings say.
			if ( !_Policy.UseProxy )
				proxyUri = null;
			else
			{
				// A PAC result is returned straight away. If the PAC step throws a timeout, I/O or
				// non-disposal InvalidOperationException, control falls through to the fixed-proxy
				// table when UseFixed is set, else null is returned. Any other exception is wrapped
				// and rethrown.
				if (   _Policy.UsePac
				    && _Policy.PacUrl != null // (@) Lack of null-valid-strings complaining
				   )
				{
					try
					 {
						proxyUri = _PacProcessor.GetProxy( destination, _Policy.PacUrl );
						return proxyUri;
					}
					catch ( Exception ex) when ( ex is TimeoutException || ( ex is InvalidOperationException && !( ex is ObjectDisposedException ) ) || ex is IOException)
					{
						HandlePacProcessorException( ex, ex.Message);
						if ( !_Policy.UseFixed )
							return null;
					}
					catch ( Exception ex)
					{
						throw new InvalidOperationException( "INTERNAL INTEGRITY ERROR! PacProcessor component threw fatal exception", ex);
					}
				}
				else if ( _Policy.UsePac )
				{
					throw new InvalidOperationException( "INTERNAL INTEGRITY ERROR! UsePac is true but PacUrl is null.");
				}

				// Also reached after a non-fatal PAC failure when UseFixed is set. The scheme is
				// matched case-insensitively against ProxyProtocolType names, and a scheme with no
				// matching member makes Enum.Parse throw ArgumentException.
				ProxyProtocolType protocolType = (ProxyProtocolType)Enum.Parse( typeof(ProxyProtocolType), destination.Scheme, true);
				if (   _Policy.UseFixed
				    && _Policy.FixedProxyTable.TryGetValue( protocolType, out var fixedProxy)
				   )
				{
					proxyUri = fixedProxy;
				}
				else
				{
					// Reaching here with UseFixed false means UseProxy is on but neither PAC nor
					// fixed proxies are enabled.
					if ( _Policy.UseFixed )
					{
						throw new InvalidOperationException( $"INTERNAL INTEGRITY ERROR! {nameof(IProxyConfigPolicy.UseFixed)} is true but the destination protocol type {protocolType} could not be found in {nameof(IProxyConfigPolicy.FixedProxyTable)}.");
					}
					else
					{
						throw new InvalidOperationException( "INTERNAL INTEGRITY ERROR! Invalid proxy settings.");
					}
				}
			}

			return proxyUri;
		 }

		/// <summary>
		/// With PAC or WPAD on, only loopback hosts bypass here, because the bypass list and
		/// BypassLocal are not consulted in that case.
		/// </summary>
		public virtual bool IsBypassed( Uri host)
		{
			if (    !_Policy.UseProxy
			     || host.IsLoopback
			   ) return true;

			if (   !_Policy.UsePac 
			    && !_Policy.UseWpad 
			   )
				return      IsMatchInBypassList( host)
						||  (   _Policy.BypassLocal
						     && IsLocal( host)
						    );
			else
				return      false;
		 }

		#pragma warning disable 67
		public event EventHandler? CredentialsChanged;
		#pragma warning restore 67

		protected virtual void ProxyConfigPolicy_PropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			SetCredentials();
			if ( e.PropertyName == "BypassList")
				SetListBypassRegexes( _Policy.BypassList);
		 }

		protected virtual void HandlePacProcessorException( Exception e, string msg)
		{/*NOTE: No notification is provided during the period access is disallowed when merely returning null. Eat this non-fatal exception*/}

		/// <summary>
		/// Called with the pattern of the regex that timed out; the base version does nothing.
		/// </summary>
		protected virtual void HandleEncounteredRegexTimeoutException( RegexMatchTimeoutException e, string pattern)
		{}

		private static bool IsAddressLocal( IPAddress ipAddress)
		{
			// Resolves this machine's own host name and reports whether the given address is one
			// of its addresses.
			IPAddress[] hostAddresses = System.Net.Dns.GetHostEntryAsync( System.Net.Dns.GetHostName() ).Result.AddressList;

			if ( hostAddresses.FirstOrDefault( addr_ => addr_.Equals( ipAddress) ) != null )
				return true;
			else
				return false;
		 }

		private static bool IsLocal( Uri host)
		{
			string strHost = host.Host;

			if ( IPAddress.TryParse( strHost, out IPAddress? ipAddress ) )
			{
				return     IPAddress.IsLoopback( ipAddress ) 
				        || IsAddressLocal(  ipAddress );
			}
			else
			{
				// Example: "intranet" has no dot and counts as local. With machine domain
				// "corp.example", "host.corp.example" has dotPos 4, giving a tail of length 13
				// that equals ".corp.example", so it is local. "a.b.corp.example" has a tail
				// ".b.corp.example" of length 15, so it is not local.
				int dotPos = strHost.IndexOf( '.');
				if ( dotPos == -1 )
				{ 	// DNS Netbios name
					return true;
				}
				else
				{	// DNS suffixed name
					string strDomain = "." + System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
					
					return    strDomain.Length == strHost.Length - dotPos 
					       && string.Compare( strDomain, 0, strHost, dotPos, strDomain.Length, StringComparison.OrdinalIgnoreCase) == 0;
				}
			}
		 }

		private void SetCredentials()
		{
			// When both values are empty, the default network credentials are used. When both are
			// set, a NetworkCredential is built, with the domain added if one is given. When only
			// one is set, the method throws before Credentials changes or the event is raised.
			if ( string.IsNullOrEmpty( _Policy.Username) && string.IsNullOrEmpty( _Policy.Password) )
			{
				Credentials = CredentialCache.DefaultNetworkCredentials;
			}
			else if ( !string.IsNullOrEmpty( _Policy.Username) && !string.IsNullOrEmpty( _Policy.Password) )
			{
				if ( string.IsNullOrEmpty( _Policy.Domain) )
					Credentials = new NetworkCredential( _Policy.Username, _Policy.Password);
				else
					Credentials = new NetworkCredential( _Policy.Username, _Policy.Password, _Policy.Domain);
			}
			else
			{
				throw new InvalidOperationException( "INTERNAL INTEGRITY ERROR! Proxy credentials are not valid. Both Username and Password must be set if one is set.");
			}
			CredentialsChanged?.Invoke( this, EventArgs.Empty);
		 }

		private void SetListBypassRegexes( List<string> bypassList)
		{
			var listRegexes = new List<Regex>();

			foreach ( string regex in bypassList)
			{
					// Turns wildcard entries into regexes by escaping dots and square brackets and
					// turning each * into .*. For example, "*.local" becomes ".*\.local". Patterns
					// are not anchored, so they can match anywhere in the tested text.
					var newRegex = new Regex( regex    .Replace(  ".", "\\.")
											                   .Replace(  "*", ".*" )
											                   .Replace(  "[", @"\[")
											                   .Replace(  "]", @"\]"),
											  RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
											  TimeSpan.FromSeconds( (double) (long) BypassListTimeout)
											  );
				listRegexes .Add     ( newRegex);
			 }
			_listBypassRegexes = listRegexes;
		 }

		private bool IsMatchInBypassList( Uri uri)
		{
			if ( _listBypassRegexes.Count == 0 ) 
				return false;

			foreach ( var bypassRegex in _listBypassRegexes )
			{
				try
				{
					if (   (   uri.IsDefaultPort
					        && bypassRegex.IsMatch(           uri.Host            ) )
					    || bypassRegex.IsMatch( $"{uri.Host}:{uri.Port}"       )
					    || bypassRegex.IsMatch( $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}"       )
					    || bypassRegex.IsMatch( $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Host}:{uri.Port}" )
					   ) return true;
				}
				catch ( RegexMatchTimeoutException ex)
				{
					// A timeout ends the whole scan with false, so later entries are not tried.
					HandleEncounteredRegexTimeoutException( ex, ex.Pattern);
					return false;
				}
			 }

			return false;
		 }
	 }
}
