/*
 * Contract for an IP whitelist that can be switched on or off, queried for a single address, and
 * refreshed from static and dynamic lists separately.
 */
using System.Collections.Generic;
using System.Net;
using MivoRia.Common.Server.Restricted;

namespace MivoRia.Common.Server.Middleware
{
    public interface IWhitelistConfiguration
    {
        bool IsWhitelistEnabled { get; set; }
        bool IsWhitelisted(IPAddress address);
        void UpdateStaticWhitelist(List<RestrictedIPData> whitelistedAddresses);
        void UpdateDynamicWhitelist(List<RestrictedIPData> whitelistedAddresses);
    }
}
