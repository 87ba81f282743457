/*
 * Declares an IP allow-list with an on/off switch, a per-address check, and separate static and
 * dynamic address lists, each updated from RestrictedIPData entries.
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
