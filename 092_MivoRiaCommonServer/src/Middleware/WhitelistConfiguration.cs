using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Common.Server.Middleware
{
    /// <summary>
    /// Configuration for IP Address ACL
    /// </summary>
    public class WhitelistConfiguration : IWhitelistConfiguration
    {
        // statically loaded whitelisted IP addresses
        private List<RestrictedIPData> _listIpAddressesStatic;
        // dynamically loaded whitelisted IP addresses
        private List<RestrictedIPData> _listIpAddressesDynamic;

        private bool _isWhitelistEnabled;

        /// <summary>
        /// True to enable whitelisting,
        /// false to allow all IP addresses (whitelist disabled)
        /// </summary>
        public bool IsWhitelistEnabled
        {
            get { return _isWhitelistEnabled; }
            set { _isWhitelistEnabled = value; }
        }

        /// <summary>
        /// Constructor if whitelist enabled
        /// </summary>
        /// <param name="isWhitelistEnabled">True to enable the whitelist, false to disable it</param>
        public WhitelistConfiguration(bool isWhitelistEnabled)
        {
            _isWhitelistEnabled = isWhitelistEnabled;
        }

        /// <summary>
        /// Is the given IP address whitelisted?
        /// </summary>
        /// <param name="address">ip address</param>
        /// <returns>true if whitelist is disabled or whitelisted,
        /// false if whitelist enabled and not whitelisted</returns>
        public bool IsWhitelisted(IPAddress address)
        {
            // Starts as true when the whitelist is disabled, so both lists are skipped and every
            // address passes.
            bool isWhitelisted = !_isWhitelistEnabled;
            if (!isWhitelisted)
            {
                // Each field is read once into a local, so a concurrent update that swaps the list
                // cannot change it between the null check and the match.
                var listIpAddresses = _listIpAddressesStatic;
                // A null or empty list matches nothing; the dynamic list is still tried.
                if (listIpAddresses != null &&
                    listIpAddresses.Any())
                {
                    isWhitelisted = RestrictedIPUtility.IsMatch(address, listIpAddresses, true);
                }

                // The dynamic list is consulted only when the static list did not match, so a
                // static match wins without a second lookup.
                if (!isWhitelisted)
                {
                    listIpAddresses = _listIpAddressesDynamic;
                    if (listIpAddresses != null &&
                        listIpAddresses.Any())
                    {
                        isWhitelisted = RestrictedIPUtility.IsMatch(address, listIpAddresses, true);
                    }
                }
            }

            return isWhitelisted;
        }

        /// <summary>
        /// Updates the whitelisted static addresses (configured part of the WebMonitor.Json file)
        /// This is a thread safe operation.
        /// </summary>
        /// <param name="whitelistedAddresses"/>
        public void UpdateStaticWhitelist(List<RestrictedIPData> whitelistedAddresses)
        {
            UpdateWhitelistThreadSafe(whitelistedAddresses, ref _listIpAddressesStatic);
        }

        /// <summary>
        /// Updates the whitelisted dynamic addresses (remote agents adding themselves to the whitelist)
        /// This is a thread safe operation.
        /// </summary>
        /// <param name="whitelistedAddresses"/>
        public void UpdateDynamicWhitelist(List<RestrictedIPData> whitelistedAddresses)
        {
            UpdateWhitelistThreadSafe(whitelistedAddresses, ref _listIpAddressesDynamic);
        }

        /// <summary>
        /// Updates the (static or dynamic) whitelist.
        /// Thread safe, synchronous.
        /// </summary>
        /// <param name="whitelistedAddresses"></param>
        /// <param name="whitelistToUpdate"></param>
        private static void UpdateWhitelistThreadSafe(List<RestrictedIPData> whitelistedAddresses, ref List<RestrictedIPData> whitelistToUpdate)
        {
            // avoid a null reference exception on the caller's whitelist, make a new one
            // (thread safe by atomic operation of assigning of memory location to local variable?)
            List<RestrictedIPData> listIpAddressesClone;
            // The caller's list is cloned, so later changes the caller makes to its own list do
            // not reach the whitelist being read.
            ObjectUtility.Clone(whitelistedAddresses, out listIpAddressesClone);

            // Readers always see either the old or the new list, never a half-built one, because
            // the field is replaced only after the clone is complete.
            whitelistToUpdate = listIpAddressesClone; // thread safe atomic operation?
        }

    } // class WhitelistConfiguration
} // namespace MivoRia.Common.Server.Middleware
