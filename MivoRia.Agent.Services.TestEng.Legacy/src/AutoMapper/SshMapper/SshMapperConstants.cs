/*
 * Supplies the table that SshErrorValueResolver uses to turn an SSH step's error key into an
 * AvailableSshErrorCode.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SshMapper
{
  /// <summary>
  /// The class is not static, but its only member is static, so it is used without creating an
  /// instance.
  /// </summary>
  internal class SshMapperConstants
  {
    /// <summary>
    /// Contains both SSH-specific keys and shared common keys. Timeouts do not share one category:
    /// authentication-timed-out gives AuthenticationFailure, handshake-timeout gives
    /// ConnectFailure, and command-execution-timeout gives TimedOut. Matching is exact and
    /// case-sensitive. Any key missing from the table is turned into Unknown by the resolver rather
    /// than here.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, AvailableSshErrorCode> SshErrorsTable = new Dictionary<string, AvailableSshErrorCode>()
    {
      {
        "cp-ssh.results.error.authentication-failed",
        AvailableSshErrorCode.AuthenticationFailure
      },
      {
        "cp-ssh.results.error.authentication-timed-out",
        AvailableSshErrorCode.AuthenticationFailure
      },
      {
        "cp-ssh.results.error.command-execution-failed",
        AvailableSshErrorCode.CommandExecutionFailure
      },
      {
        "cp-ssh.results.error.command-execution-timeout",
        AvailableSshErrorCode.TimedOut
      },
      {
        "cp-ssh.results.error.command-too-long",
        AvailableSshErrorCode.CommandTooLong
      },
      {
        "cp-ssh.results.error.handshake-failure",
        AvailableSshErrorCode.ConnectFailure
      },
      {
        "cp-ssh.results.error.handshake-timeout",
        AvailableSshErrorCode.ConnectFailure
      },
      {
        "cp-ssh.results.error.invalid-host",
        AvailableSshErrorCode.UrlFailure
      },
      {
        "cp-ssh.results.error.password-expired",
        AvailableSshErrorCode.PasswordExpired
      },
      {
        "cp-ssh.results.error.unknown",
        AvailableSshErrorCode.Unknown
      },
      {
        "common.results.error.cannot-connect",
        AvailableSshErrorCode.ConnectFailure
      },
      {
        "common.results.error.dns-resolution-failure",
        AvailableSshErrorCode.DnsFailure
      },
      {
        "common.results.error.unknown-connect-failure",
        AvailableSshErrorCode.ConnectFailure
      },
      {
        "common.results.error.other.invalid-url",
        AvailableSshErrorCode.UrlFailure
      },
      {
        "common.results.error.other.too-much-time",
        AvailableSshErrorCode.TooMuchTime
      }
    };
  }
}
