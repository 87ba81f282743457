using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Common.Server.Middleware
{
	/// <summary>
	/// An address passes if it matches either list; a null or empty list matches nothing, so with
	/// both empty every address is refused while enabled.
	/// </summary>
	public class WhitelistConfiguration : IWhitelistConfiguration
	{
		private List<RestrictedIPData> _listIpAddressesStatic;
		private List<RestrictedIPData> _listIpAddressesDynamic;

		// runtime-disabling whitelist (for debugging/troubleshooting)
		private bool _isWhitelistEnabled;

		public bool IsWhitelistEnabled {
			get => _isWhitelistEnabled;
			set => _isWhitelistEnabled = value;
		}
		
		/// <summary>
		/// The whitelist will be updated later
		/// </summary>
		public WhitelistConfiguration(bool isWhitelistEnabled)
		{
			this._isWhitelistEnabled = isWhitelistEnabled;
		}

		public bool IsWhitelisted(IPAddress address)
		{
			// if whitelists are disabled at runtime, return true for all requests
			if (!_isWhitelistEnabled)
				return true;
			
			// match request address against lists of whitelisted addresses coming from the client or system settings
			var listIpsStatic = _listIpAddressesStatic;
			// Each field is read once into a local, so a concurrent replacement cannot change a
			// list between its null check and its match.
			var listIPsDynamic = _listIpAddressesDynamic;
			
			return (listIpsStatic != null && listIpsStatic.Any() && RestrictedIPUtility.IsMatch(address, listIpsStatic, true))
				   || (listIPsDynamic != null && listIPsDynamic.Any() && RestrictedIPUtility.IsMatch(address, listIPsDynamic, true));
		}

		public void UpdateStaticWhitelist(List<RestrictedIPData> whitelistedAddresses)
		{
			UpdateWhitelistThreadSafe(whitelistedAddresses, ref _listIpAddressesStatic);
		}

		public void UpdateDynamicWhitelist(List<RestrictedIPData> whitelistedAddresses)
		{
			UpdateWhitelistThreadSafe(whitelistedAddresses, ref _listIpAddressesDynamic);
		}

		/// <summary>
		/// Swapping in a fresh cloned list means readers holding the old reference keep iterating
		/// it unchanged, and later edits to the caller's list or its items do not leak in.
		/// </summary>
		private static void UpdateWhitelistThreadSafe(List<RestrictedIPData> whitelistedAddresses, ref List<RestrictedIPData> whitelistToUpdate)
		{
			// response processing of DynamicWhitelist can run in a different thread than the configuration thread, so to avoid
			// concurrency modification exceptions, just replace the entire list
			
			// we want to guarantee that the address objects in the list are distinct from the addresses in the original list, 
			// so clone the list and create new object instances
			ObjectUtility.Clone(whitelistedAddresses, out List<RestrictedIPData> lista);
			whitelistToUpdate = lista;
		}
	}
}
