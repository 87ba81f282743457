/*
 * Decides whether a client, given as an IPAddress, a domain, or a string that may be either,
 * passes a restricted-IP list. The three matching methods share one rule: localhost forms always
 * pass. Otherwise the result starts as the opposite of onlyAllowRestricted and flips at the first
 * entry that matches. IsLocalhostMatch and IsIPv6LinkLocal supply the localhost test, which also
 * counts IPv6 link-local addresses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace MivoRia.Common.Server.Restricted
{
  /// <summary>Restricted IP address utility methods.
  /// </summary>
  public static class RestrictedIPUtility
  {
    #region constants

    // defined by RFC https://en.wikipedia.org/wiki/Link-local_address
    private const           int    IPv6LinkLocalPrefixLength = 4;
    private const           int    IPv6LinkLocalMin          = 0xFE80;
    private const           int    IPv6LinkLocalMax          = 0xFEBF;
    private const           string LocalHostIpAddress        = "127.0.0.1";
    private const           string LocalHostIpAddressV6      = "::1";
    private const           string LocalHostDomain           = "localhost";
    #endregion constants

    #region methods

    /// <summary>
    /// With onlyAllowRestricted true, the result starts false and a match makes it true, so the
    /// list acts as an allow list. With false it starts true and a match makes it false, a deny
    /// list. A null or empty list leaves the starting value.
    /// </summary>
    public static bool IsMatch(IPAddress address, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
    {
      // A null address never passes, not even as localhost.
      if(null == address)
        return false;

      bool             result        = !onlyAllowRestricted;
      int              countRestrict = listRestricted?.Count ?? 0;

      RestrictedIPData     restrict = null;
      if(!IsLocalhostMatch(address))
      {
        if(0 < countRestrict)
        {
          // check whether the IP address is restricted
          for(int loopRestrict = 0; loopRestrict < countRestrict; loopRestrict++)
          {
            restrict = listRestricted[loopRestrict];
            if(restrict.IsMatch(address))
            {
              result = !result;
              break;
            } // if
          } // for
        } // if
      }
      else
      {
        result = true; // always automatically allow 'localhost'
      } // else

      return result;
    } // IsMatch

    /// <summary>
    /// Same rule as the IPAddress overload, applied to a domain through each entry's string
    /// IsMatch.
    /// </summary>
    public static bool IsMatch(string domain, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
    {
      if(null == domain)
        return false;

      bool             result      = !onlyAllowRestricted;
      int              countRestrict = listRestricted?.Count ?? 0;

      RestrictedIPData     restrict = null;
      if(!IsLocalhostMatch(domain))
      {
        if(0 < countRestrict)
        {
          // check whether the domain is restricted
          for(int loopRestrict = 0; loopRestrict < countRestrict; loopRestrict++)
          {
            restrict = listRestricted[loopRestrict];
            if(restrict.IsMatch(domain))
            {
              result = !result;
              break;
            } // if
          } // for
        } // if
      }
      else
      {
        result = true; // always automatically allow 'localhost'
      } // else

      return result;
    } // IsMatch

    public static bool IsMatchDomainOrIPAddress(string domainOrIPAddress, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted)
      => IsMatchDomainOrIPAddress(domainOrIPAddress, listRestricted, onlyAllowRestricted, out RestrictedIPData _);

    /// <summary>
    /// Same rule using each entry's IsMatchDomainOrIPAddress. data is null for a null input or a
    /// localhost form; otherwise it holds the last entry examined, which without a match is the
    /// list's final entry, so only the return value tells whether it matched.
    /// </summary>
    public static bool IsMatchDomainOrIPAddress(string domainOrIPAddress, IList<RestrictedIPData> listRestricted, bool onlyAllowRestricted, out RestrictedIPData data)
    {
      data = null;
      if(null == domainOrIPAddress)
        return false;

      bool result      = !onlyAllowRestricted;
      int  countRestrict = listRestricted?.Count ?? 0;

      if(!IsLocalhostMatch(domainOrIPAddress))
      {
        if(0 < countRestrict)
        {
          // check whether the domain is restricted
          for(int loopRestrict = 0; loopRestrict < countRestrict; loopRestrict++)
          {
            data = listRestricted[loopRestrict];
            if(data.IsMatchDomainOrIPAddress(domainOrIPAddress))
            {
              result = !result;
              break;
            } // if
          } // for
        } // if
      }
      else
      {
        result = true; // always automatically allow 'localhost'
      } // else

      return result;
    } // IsMatchDomainOrIPAddress

    public static bool IsLocalhostMatch(IPAddress address)
    {
      bool result = false;
      if(null != address)
      {
        string addressText = address.ToString();
        result = addressText.Equals(LocalHostIpAddress) || addressText.Equals(LocalHostIpAddressV6) || IsIPv6LinkLocal(addressText);
      }
      return result;
    } // IsLocalhostMatch

    /// <summary>
    /// The string form also accepts the name localhost; comparisons are exact, so other spellings
    /// or letter case do not match.
    /// </summary>
    public static bool IsLocalhostMatch(string domainOrIPAddress)
      => null != domainOrIPAddress && (domainOrIPAddress.Equals(LocalHostIpAddress) || domainOrIPAddress.Equals(LocalHostIpAddressV6) || domainOrIPAddress.Equals(LocalHostDomain) || IsIPv6LinkLocal(domainOrIPAddress));
    public static bool IsIPv6LinkLocal(string address)
    {
      bool result = false;
      if((address?.Length ?? 0) > IPv6LinkLocalPrefixLength && ':' == address[IPv6LinkLocalPrefixLength])
      {
        string leadingGroup = address.Substring(0, IPv6LinkLocalPrefixLength);
        int    val = 0;
        NumberFormatInfo info = CultureInfo.CurrentCulture.NumberFormat;
        if(int.TryParse(leadingGroup, NumberStyles.AllowHexSpecifier, info, out val))
          result = val >= IPv6LinkLocalMin && !(val > IPv6LinkLocalMax);
      }
      return result;
    } // IsIPv6LinkLocal
    #endregion methods
  } // RestrictedIPUtility
} // MivoRia.Common.Server.Restricted
