/*
 * Resolves a URL's host name through a timed DNS provider and turns known argument and socket
 * failures into result error codes instead of exceptions. It also provides argument checks that
 * throw standard argument exceptions for null or empty values.
 */
namespace MivoRia.Agent.Monitor.Sdk.Tools;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Monitor.Domain.Entities;

public class SafeTimedDnsResolver: Interfaces.IDnsResolver
{
  public SafeTimedDnsResolver(Interfaces.IDnsResolverProvider dnsProvider) => _dnsProvider = dnsProvider;

  public Entities.DnsResult Resolve(Uri url, DataTypes.DnsAddressSelectionStrategy strategy)
  {
    string errorCode= null;
    string hostName = null;
    System.Net.IPAddress hostAddress = null;
    Agent.Domain.ValueTypes.Time.TimeFrame timeFrame = Agent.Domain.ValueTypes.Time.TimeFrame.Invalid;

    // Catches are ordered narrowest first: ArgumentNullException and ArgumentOutOfRangeException
    // derive from ArgumentException, so they must come before it to get their own codes.
    try
    {
      (var resolveTimeFrame, var resolvedAddress) = _dnsProvider.TimedResolveHost(url.DnsSafeHost, strategy);
      hostName = url.DnsSafeHost;
      hostAddress = resolvedAddress;
      timeFrame = resolveTimeFrame;
    }
    catch (ArgumentNullException)
    {
      errorCode = "cp-ntp.results.error.missing-host-name-or-address";
    }
    catch (ArgumentOutOfRangeException)
    {
      errorCode = "cp-ntp.results.error.host-name-too-long";
    }
    catch (ArgumentException)
    {
      errorCode = "cp-ntp.results.error.invalid-host-name";
    }
    catch (System.Net.Sockets.SocketException)
    {
      errorCode = "cp-ntp.results.error.dns-resolution-failure";
    }

    // On failure hostName and hostAddress stay null, timeFrame stays Invalid and errorCode is set;
    // on success errorCode is null.
    return Entities.DnsResult.Create(errorCode, hostName, hostAddress, timeFrame);
  }

  private readonly Interfaces.IDnsResolverProvider _dnsProvider;
}

public static class ValidationHelper
{
  /// <summary>
  /// Flags are tested bit by bit. With NotEmpty alone a null string still fails, since
  /// IsNullOrEmpty treats it as empty, but it raises ArgumentException instead of
  /// ArgumentNullException.
  /// </summary>
  public static void VerifyArgument(string argument, string argumentName, StringCheck checkFlags = StringCheck.NotNullAndNotEmpty)
  {
    if ((checkFlags & StringCheck.NotNull) != 0)
      CheckNullArgument(argument, argumentName);

    if ((checkFlags & StringCheck.NotEmpty) != 0)
      CheckEmptyStringArgument(argument, argumentName);
  }

  public static void VerifyArgument(object argument, string argumentName)
    => CheckNullArgument(argument, argumentName);

  [Flags]
  public enum StringCheck
  {
    NotNull = 0x01,
    NotEmpty = 0x02,
    NotNullAndNotEmpty = 0x03
  }

  public const string UnknownParameterName = "(UNKNOWN PARAMETER NAME)";

  public const string ErrorStringParameterIsEmpty = "String parameter is empty";

  private static void CheckNullArgument(object arg, string argName)
  {
    if (arg != null) return;
    // A null argument name is replaced by UnknownParameterName.
    throw new ArgumentNullException(argName ?? UnknownParameterName);
  }

  private static void CheckEmptyStringArgument(string arg, string argName)
  {
    if (!string.IsNullOrEmpty(arg)) return;
    throw new ArgumentException(ErrorStringParameterIsEmpty, argName ?? UnknownParameterName);
  }
}

public class SimpleDictionarySerializer
{
}
