/*
 * Measures how a host answers ICMP, TCP or UDP probes and returns the result as PingData, with
 * settings held in static fields. AddParameters registers those settings, and each parameter's
 * OnSetValue handler copies the new value into a field that later pings read. PingAny picks the
 * protocol, and the host-name overloads resolve the name before calling the address overloads.
 * ICMP and UDP pings run an external trace-route process and parse its JSON output, while TCP
 * pings drive sockets directly and use TcpPingData to wait on asynchronous connects. Reverse DNS
 * uses either native getnameinfo or Dns.GetHostEntry.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
  /// <summary>
  /// All members are static, so a setting changed through configuration applies to every later ping
  /// in the process.
  /// </summary>
  public static class PingUtility
  {
    private const string ParameterAttemptsFull = "PingAttemptsFull";
    private const string ParameterAttemptsFullDescription = "Specifies the default #-of-attempts when making a ping for a full client.";
    private const string ParameterAttemptsLight = "PingAttemptsLight";
    private const string ParameterAttemptsLightDescription = "Specifies the default #-of-attempts when making a ping for a light client.";
    private const string ParameterBufferSize = "PingBufferSize";
    private const string ParameterBufferSizeDescription = "Specifies the fixed buffer size used for ping data.";
    private const string ParameterBufferSizeLight = "PingBufferSizeLight";
    private const string ParameterBufferSizeLightDescription = "Specifies the fixed buffer size used for light-weight ping data (like for trace-route).";
    private const string ParameterBufferSizeTcpReceive = "PingBufferSizeTcpReceive";
    private const string ParameterBufferSizeTcpReceiveDescription = "Specifies the fixed buffer size used for receiving TCP-Ping data.";
    private const string ParameterDontFragment = "PingDontFragment";
    private const bool ParameterDontFragmentDefault = true;
    private const string ParameterDontFragmentDescription = "If set, it'll prevent fragmentation of the ping data.";
    private const string ParameterUseGetNameInfoForReverseDnsLookup = "PingUseGetNameInfoForReverseDnsLookup";
    private const bool ParameterUseGetNameInfoForReverseDnsLookupDefault = true;
    private const string ParameterUseGetNameInfoForReverseDnsLookupDescription = "If set, it'll use the 'getnameinfo' method for doing reverse lookups as opposed to using 'gethostbyaddr'.";
    private const string ParameterTimeoutMSec = "PingTimeoutMSec";
    private const string ParameterTimeoutMSecDescription = "Specifies the #-of-msec before timing-out of a ping.";
    private const string ParameterTimeToLive = "PingTimeToLive";
    private const string ParameterTimeToLiveDescription = "Specifies the #-of-routing nodes that can forward the ping data.";
    /// <summary>
    /// The DefaultInt of each limits object seeds the matching static field below, so the fields
    /// hold usable values before any configuration arrives.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterAttemptsFullLimits = new ConfigParameterIntegerLimits(5, 1, 10);
    private static readonly ConfigParameterIntegerLimits ParameterAttemptsLightLimits = new ConfigParameterIntegerLimits(3, 1, 10);
    private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLimits = new ConfigParameterIntegerLimits(64, 32, 1400);
    private static readonly ConfigParameterIntegerLimits ParameterBufferSizeLightLimits = new ConfigParameterIntegerLimits(64, 32, 1400);
    private static readonly ConfigParameterIntegerLimits ParameterBufferSizeTcpReceiveLimits = new ConfigParameterIntegerLimits(16384, 8196, 65536); // == 16K|8K|64K
    private static readonly ConfigParameterIntegerLimits ParameterTimeoutMSecLimits = new ConfigParameterIntegerLimits(2000, 500, 5000);
    private static readonly ConfigParameterIntegerLimits ParameterTimeToLiveLimits = new ConfigParameterIntegerLimits(128, 32, 256);

    /// <summary>
    /// Six ASCII bytes of NOOP text sent as the probe payload on each send-and-receive attempt. It
    /// can name TCPPING_NOOP, declared further down, because that is a compile-time constant.
    /// </summary>
    internal static readonly byte[] TCPPING_NOOP_BUFFER_SEND = Encoding.ASCII.GetBytes(TCPPING_NOOP);

    /// <summary>
    /// Chooses the path taken by the DoReverseDnsLookup overload that has no useGetNameInfo
    /// argument.
    /// </summary>
    private static bool _useGetNameInfoForReverseDnsLookups = true;
    private static short _attemptsFull = (short) ParameterAttemptsFullLimits.DefaultInt;
    private static short _attemptsLight = (short) ParameterAttemptsLightLimits.DefaultInt;
    private static short _bufferSize = (short) ParameterBufferSizeLimits.DefaultInt;
    private static short _bufferSizeLight = (short) ParameterBufferSizeLightLimits.DefaultInt;
    private static int _bufferSizeTcpReceive = ParameterBufferSizeTcpReceiveLimits.DefaultInt;
    private static int _timeoutMSec = ParameterTimeoutMSecLimits.DefaultInt;
    /// <summary>
    /// Static fields initialize in textual order, so _bufferSize and _bufferSizeLight must stay
    /// above these lines. Moved below them, they would still be zero when these random strings are
    /// built.
    /// </summary>
    private static byte[] _buffer = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(new EnglishStringRandomizeParameter("Buffer", RandomizeStringCase.Both, _bufferSize)));
    private static byte[] _bufferLight = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(new EnglishStringRandomizeParameter("BufferTraceRoute", RandomizeStringCase.Both, _bufferSizeLight)));
    /// <summary>
    /// The TTL starts at the TTL limits' default and DontFragment starts true. The handlers change
    /// this one instance in place rather than replacing it.
    /// </summary>
    private static PingOptions _pingOptions = new PingOptions(ParameterTimeToLiveLimits.DefaultInt, true);

    public const int DefaultPingTcpPort = 80;
    private const string TCPPING_NOOP = "NOOP\r\n";

    public static short AttemptsFull { get => _attemptsFull;}

    public static short AttemptsLight { get => _attemptsLight; }

    public static short BufferSize { get => _bufferSize;}

    public static short BufferSizeLight { get => _bufferSizeLight; }

    /// <summary>
    /// Read from the shared PingOptions, so it follows the PingDontFragment parameter as soon as
    /// that parameter's handler runs.
    /// </summary>
    public static bool DontFragment { get => _pingOptions.DontFragment; }

    public static int TimeoutMSec { get => _timeoutMSec; }

    /// <summary>
    /// Registers nine settings on the container and subscribes one handler to each. The static
    /// fields change only when a parameter raises OnSetValue, so until then they keep the defaults
    /// above.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      ConfigParameter param;

      param = new ConfigParameter(
        ParameterAttemptsFull,
        ParameterAttemptsFullDescription,
        ParameterAttemptsFullLimits);
      param.OnSetValue += param_OnSetValueAttemptsFull;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterAttemptsLight,
        ParameterAttemptsLightDescription,
        ParameterAttemptsLightLimits);
      param.OnSetValue += param_OnSetValueAttemptsLight;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterBufferSize,
        ParameterBufferSizeDescription,
        ParameterBufferSizeLimits);
      param.OnSetValue += param_OnSetValueBufferSize;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterBufferSizeLight,
        ParameterBufferSizeLightDescription,
        ParameterBufferSizeLightLimits);
      param.OnSetValue += param_OnSetValueBufferSizeLight;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterBufferSizeTcpReceive,
        ParameterBufferSizeTcpReceiveDescription,
        ParameterBufferSizeTcpReceiveLimits);
      param.OnSetValue += param_OnSetValueBufferSizeTcpReceive;
      parameters.Add(param);

      // Boolean parameters take a plain default value instead of an integer limits object.
      param = new ConfigParameter(
        ParameterDontFragment,
        ParameterDontFragmentDescription,
        ParameterDontFragmentDefault);
      param.OnSetValue += param_OnSetValueDontFragment;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterTimeoutMSec,
        ParameterTimeoutMSecDescription,
        ParameterTimeoutMSecLimits);
      param.OnSetValue += param_OnSetValueTimeoutMSec;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterTimeToLive,
        ParameterTimeToLiveDescription,
        ParameterTimeToLiveLimits);
      param.OnSetValue += param_OnSetValueTimeToLive;
      parameters.Add(param);

      param = new ConfigParameter(
        ParameterUseGetNameInfoForReverseDnsLookup,
        ParameterUseGetNameInfoForReverseDnsLookupDescription,
        ParameterUseGetNameInfoForReverseDnsLookupDefault);
      param.OnSetValue += param_OnSetValueUseGetNameInfoForReverseDnsLookup;
      parameters.Add(param);
    }

    private static void param_OnSetValueAttemptsFull(object sender, EventArgs e)
    {
      _attemptsFull = ((ConfigParameter)sender).ValueShort;
    }

    private static void param_OnSetValueAttemptsLight(object sender, EventArgs e)
    {
      _attemptsLight = ((ConfigParameter)sender).ValueShort;
    }

    /// <summary>
    /// Rebuilds the random ASCII payload from a fresh string sized by the new value, so the size
    /// field and the byte array change together.
    /// </summary>
    private static void param_OnSetValueBufferSize(object sender, System.EventArgs e)
    {
      _bufferSize = ((ConfigParameter)sender).ValueShort;
      _buffer = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(new EnglishStringRandomizeParameter("Buffer", RandomizeStringCase.Both, _bufferSize)));
    }

    private static void param_OnSetValueBufferSizeLight(object sender, System.EventArgs e)
    {
      _bufferSizeLight = ((ConfigParameter)sender).ValueShort;
      _bufferLight = Encoding.ASCII.GetBytes(RandomizeUtility.RandomString(new EnglishStringRandomizeParameter("BufferTraceRoute", RandomizeStringCase.Both, _bufferSizeLight)));
    }

    /// <summary>
    /// Kept as int rather than short because its range reaches 65536, which is above the short
    /// maximum of 32767.
    /// </summary>
    private static void param_OnSetValueBufferSizeTcpReceive(object sender, System.EventArgs e)
    {
      _bufferSizeTcpReceive = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueDontFragment(object sender, EventArgs e)
    {
      _pingOptions.DontFragment = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueTimeoutMSec(object sender, EventArgs e)
    {
      _timeoutMSec = ((ConfigParameter)sender).ValueInt;
    }

    /// <summary>
    /// This TTL is passed as -ping_ttl to the ICMP and UDP processes unless a ping supplies its own
    /// override.
    /// </summary>
    private static void param_OnSetValueTimeToLive(object sender, EventArgs e)
    {
      _pingOptions.Ttl = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueUseGetNameInfoForReverseDnsLookup(object sender, EventArgs e)
    {
      _useGetNameInfoForReverseDnsLookups = ((ConfigParameter)sender).ValueBool;
    }

    /// <summary>
    /// Native getnameinfo from the Linux C library. The getnameinfo branch of DoReverseDnsLookup
    /// has no try block, so a failure to load or call it propagates to the caller.
    /// </summary>
    [DllImport( "libc.so.6", CharSet = CharSet.Ansi )]
    internal static extern SocketError getnameinfo(
      [In] byte[] sa,
      [In] int salen,
      [In, Out] StringBuilder host,
      [In] int hostlen,
      [In, Out] StringBuilder serv,
      [In] int servlen,
      [In] int flags
      );

    public static string DoReverseDnsLookup(IPAddress address, ILogger log = null)
    {
      return DoReverseDnsLookup(address, log, _useGetNameInfoForReverseDnsLookups);
    }

    /// <summary>
    /// Returns a host name, or null when the lookup fails or yields only the address text itself.
    /// </summary>
    public static string DoReverseDnsLookup(IPAddress address, ILogger log, bool useGetNameInfo)
    {
      string retVal = null;

      if( useGetNameInfo )
      {
        // Serializing an IPEndPoint gives the raw socket-address layout that the native call
        // takes. The port is irrelevant because no service name is requested: serv is null and its
        // length is 0.
        SocketAddress sa = new IPEndPoint(address, 0).Serialize();
        StringBuilder sb = new StringBuilder(1025);
        int sa_size = sa.Size;
        byte[] sa_byte = new byte[sa_size];

        // SocketAddress exposes its bytes only through its indexer, so they are copied one by one
        // into the array the native call needs.
        for( int i = 0; i<sa_size; i++ )
        {
          sa_byte[i] = sa[i];
        }

        // The builder's capacity is passed as hostlen so the native side knows how much room it
        // has.
        SocketError se = getnameinfo( sa_byte, sa_size, sb, sb.Capacity, null, 0, 4 );

        if( se == SocketError.Success )
        {
          string tmp = sb.ToString();

          if( !tmp.Equals( address.ToString() ) )
          {
            retVal = tmp;
          }
        }
        else if( log != null )
        {
          log.Allow( LoggerLevel.Debug )?.Debug( $"SocketError.{se} - addr={address}" );
        }
      }
      else
      {
        // Any exception from the managed lookup is swallowed, logged only when a logger is given,
        // and yields null.
        try
        {
          string tmp = Dns.GetHostEntry( address ).HostName;

          if( !tmp.Equals( address.ToString() ) )
          {
            retVal = tmp;
          }
        }
        catch( Exception ex )
        {
          if( log != null )
          {
            log.Allow( LoggerLevel.Debug )?.Debug( ex, $"addr={address}" );
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// The default label shares the ICMP block, so any monitor type not listed here is pinged by
    /// ICMP. A null address sends the call through the string overloads, which resolve host and
    /// never do a reverse lookup.
    /// </summary>
    public static PingData PingAny(AvailableMonitorType monitorType, IPAddress address, string host, int port, Logger log, short attempts, bool doDnsLookup, bool isLight, Int16 bufferSizeOverride)
    {
      PingData retVal;

      switch( monitorType )
      {
        default:
        case AvailableMonitorType.ICMP:
        {
          if( address == null )
          {
            retVal = Ping(host, log, attempts, out _, isLight, bufferSizeOverride);
          }
          else
          {
            retVal = Ping(address, log, attempts, out _, doDnsLookup, isLight, bufferSizeOverride);
          }
          break;
        }

        case AvailableMonitorType.TCP:
        {
          if( address == null )
          {
            // TCP from here always runs connect-only over TCP, with ttl 0 meaning the configured
            // TTL.
            retVal = TcpPing(host, 0, port, log, attempts, false, true);
          }
          else
          {
            retVal = TcpPing(address, 0, port, log, attempts, doDnsLookup, false, true);
          }
          break;
        }

        case AvailableMonitorType.UDP:
        {
          if( address == null )
          {
            // UDP pings take no doDnsLookup argument, so the flag has no effect on this branch.
            retVal = UdpPing(host, port, log, attempts);
          }
          else
          {
            retVal = UdpPing(address, port, log, attempts);
          }
          break;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Resolves host through UrlUtility, which takes it by ref and may rewrite it, then pings the
    /// address without a reverse lookup. An exception, such as a failed resolution, yields a fresh
    /// PingData marked UnknownHost.
    /// </summary>
    public static PingData Ping(string host, Logger log, short attempts, out PingReply pingReply, bool isLight, Int16 bufferSizeOverride)
    {
      PingData retVal = null;

      pingReply = null;

      try
      {
        IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);
        retVal = Ping(address, log, attempts, out pingReply, false, isLight, bufferSizeOverride);
      }
      catch( Exception )
      {
        retVal = new PingData();

        retVal.FailureStatus = AvailablePingErrorCode.UnknownHost;

        log?.Allow(LoggerLevel.Debug)?.Debug("host=" + host);
      }
      finally
      {
        // Ping was a SyncMethod which returns null ...
        // ... but we cannot be sure that we found the address
        if( retVal.Address == null || !retVal.Address.ToString().Equals( host ) )
        {
          retVal.HostName = host;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Ping of a trace-route hop: the hop number is the TTL (0: the configured TTL) and the replies
    /// go into existingPingData when given. These pings are ICMP already, whatever
    /// modeIcmpMandatory says.
    /// </summary>
    public static PingData Ping(IPAddress address, Logger log, short attempts, out PingReply pingReply, bool modeIcmpMandatory, Int16 bufferSizeOverride, PingData existingPingData = null, int hopNumber = 0)
    {
      // The sixth argument here is a bool, so the call resolves to the overload below with
      // doDnsLookup and isLight both false. hopNumber becomes its ttlOverride.
      return Ping(address, log, attempts, out pingReply, false, false, bufferSizeOverride, existingPingData, hopNumber);
    }

    /// <summary>
    /// Runs one external trace-route process in ICMP ping mode for all attempts and fills PingData
    /// from its JSON output. When retOverride is given, ReadDictionary writes into that object and
    /// it is returned instead of a new one.
    /// </summary>
    public static PingData Ping(IPAddress address, Logger log, short attempts, out PingReply pingReply, bool doDnsLookup, bool isLight, Int16 bufferSizeOverride, PingData retOverride = null, Int32 ttlOverride=0 )
    {
      pingReply = null;

      // --- Validate
      if( attempts == 0 )
      {
        // Zero attempts means the configured full-client count, 5 by default.
        attempts = _attemptsFull;
      }

      int timeoutMSec = TimeoutMSec;
      // The process gets the per-attempt timeout times the attempt count as its overall limit, for
      // example 2000 ms × 5 = 10000 ms.
      int timeoutMSecEffective = timeoutMSec * attempts;

      StopWatch swTiming = new StopWatch(true);
      PingData retVal = retOverride==null ? new PingData(address) : retOverride;

      try
      {
        TraceRouteUtility.TraceRouteUpdMode mode = TraceRouteUtility.TraceRouteUpdMode.PingIcmp;

        // The spaces around -6 keep it apart from the attempts value. With 5 attempts the text
        // ends in "-attempts=5 -6 ".
        string ipv6String = MonitorNetworkData.IsIPv6Enabled ? " -6 " : string.Empty;

        // With defaults and no TTL override, the arguments carry -ping_ttl=128 -timeout=2000
        // -attempts=5 alongside the host and the integer value of the mode.
        var traceRouteArgs = string.Format(CultureInfo.InvariantCulture,
                  "-json " +
                    $"-host={address} " +
                    $"-trace_mode={(int) mode} " +
                    $"-ping_ttl={(ttlOverride == 0 ? _pingOptions.Ttl : ttlOverride )} " +
                    $"-timeout={timeoutMSec} " +
                    $"-attempts={attempts}" + ipv6String);

        var ret = TraceRouteUtility.DoExecTraceRouteUdpProcess(traceRouteArgs, timeoutMSecEffective, attempts, false, log);

        string output = ret.Item1;
        bool success = ret.Item2;

        // Only a run the process helper reports as successful is parsed. Fields come from the JSON
        // dictionary, so FailureStatus, round trips and other values reflect the tool's own
        // result.
        if( success )
        {
          JsonObject bodyObj = new JsonObject();
          bodyObj.Parse( output, 0, false );
          retVal.ReadDictionary( bodyObj.DictionaryObject );
        }
        else
        {
          // Every unsuccessful run is reported as Timeout, whatever the actual cause.
          retVal.FailureStatus = AvailablePingErrorCode.Timeout;
        }
      }
      catch( Exception ex )
      {
        // Exceptions, including JSON parse failures, become UnknownProblem.
        retVal.FailureStatus = AvailablePingErrorCode.UnknownProblem;

        log?.Allow(LoggerLevel.Debug)?.Debug( ex, $"addr=\"{address}\"" );
      }
      finally
      {
        // The finally block fills only what the parsed output left empty, so values from JSON or
        // from retOverride take precedence.
        if( retVal.Address == null )
        {
          retVal.Address = address;
        }

        // Falls back to locally measured wall time, including process start-up, when no span was
        // reported.
        if( retVal.SpanMSec == 0 )
        {
          retVal.SpanMSec = BaseWaterfallMetric.GetTimingMSec( swTiming.Stop( false ) );
        }

        // The reverse lookup runs only when requested and no name is known yet. A result of null
        // leaves HostName null.
        if( doDnsLookup && (retVal.HostName == null || retVal.HostName == String.Empty))
        {
          retVal.HostName = PingUtility.DoReverseDnsLookup(address, log);
        }
      }

      return retVal;
    }

    /// <summary>
    /// Follows the same resolve, ping and fill-HostName pattern as Ping(string), logging whether
    /// the TCP or the UDP variant failed.
    /// </summary>
    public static PingData TcpPing(string host, int ttl, int port, Logger log, short attempts, bool useUdp, bool doConnectOnly)
    {
      PingData retVal = null;

      try
      {
        IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);
        retVal = TcpPing(address, ttl, port, log, attempts, false, useUdp, doConnectOnly);
      }
      catch( Exception )
      {
        retVal = new PingData();

        retVal.FailureStatus = AvailablePingErrorCode.UnknownHost;

        log?.Allow(LoggerLevel.Debug)?.Debug("{0} - host={1}", (!useUdp ? "Tcp" : "Udp"), host);
      }
      finally
      {
        // Ping was a SyncMethod which returns null ...
        // ... but we cannot be sure that we found the address
        if( retVal.Address == null || !retVal.Address.ToString().Equals( host ) )
        {
          retVal.HostName = host;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Runs the attempts one after another, each on a fresh socket, and records one round-trip
    /// entry per attempt, null for a failure. Connect-only TCP times the asynchronous connect.
    /// Otherwise the call connects over TCP and times a NOOP send plus one receive. FailureStatus
    /// keeps the first failure's code because later failures check HasError first.
    /// </summary>
    public static PingData TcpPing(IPAddress address, int ttl, int port, Logger log, short attempts, bool doDnsLookup, bool useUdp, bool doConnectOnly)
    {
      // stopWatch covers the whole call, while stopWatchBleq is restarted to time each probe.
      StopWatch stopWatch = new StopWatch( true );
      StopWatch stopWatchBleq = new StopWatch( _timeoutMSec * 2 );

      PingData retVal = new PingData(address);
      int recvCountMSec = 0;
      int bytesSent;
      int bytesRecv;
      // The receive buffer is allocated once per call and reused by every attempt.
      byte[] buffer = new byte[_bufferSizeTcpReceive];

      // Declared outside the loop so the per-attempt finally block can close whatever socket the
      // attempt created.
      Socket s = null;
      double timing = 0.0;
      TcpPingData tcpPingData = null;

      if( attempts == 0 )
      {
        attempts = _attemptsFull;
      }

      if( ttl == 0 )
      {
        ttl = _pingOptions.Ttl;
      }

      // --- Ping!
      log?.Allow(LoggerLevel.Debug)?.Info( string.Format( "Ping {0} -address={1} -ping_ttl={2} -port={3} -attempts={4}", (!useUdp ? "Tcp" : "Udp"), address, ttl, port, attempts ) );
      for( short i=0; i<attempts; i++ )
      {
        try
        {
          // Counted before anything can throw, so failed attempts count as sent. The value of 1
          // also marks the first attempt for the reverse lookup in finally.
          retVal.PacketsSent++;

          if( !useUdp )
          {
            s = new Socket( address.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
          }
          else
          {
            s = new Socket( address.AddressFamily, SocketType.Dgram, ProtocolType.Udp );
          }

          // The non-short-circuit | gives the same result as || here. Send and receive timeouts
          // are set for UDP and for TCP send-receive, while connect-only TCP gets its time limit
          // from WaitForIsDone.
          if( !doConnectOnly | useUdp )
          {
            s.SetSocketOption( SocketOptionLevel.Socket,
               SocketOptionName.SendTimeout,
               _timeoutMSec );
            s.SetSocketOption( SocketOptionLevel.Socket,
               SocketOptionName.ReceiveTimeout,
               _timeoutMSec );
          }

          if( !useUdp )
          {
            if( doConnectOnly )
            {
              // One TcpPingData serves all attempts. ResetSocket points it at the new socket and
              // rearms its event.
              if( tcpPingData == null )
              {
                tcpPingData = new TcpPingData( s );
              }
              else
              {
                tcpPingData.ResetSocket( s );
              }

              stopWatchBleq.Start();
              try
              {
                // Passing the socket as the state lets ConnectCallback tell which attempt a
                // completion belongs to.
                s.BeginConnect( address, port, new AsyncCallback( tcpPingData.ConnectCallback ), s );

                if( !tcpPingData.WaitForIsDone( _timeoutMSec ) )
                {
                  retVal.AddRoundTripTime(null);

                  if( !retVal.HasError )
                  {
                    SocketError err = tcpPingData.Error;
                    // TimedOut comes either from WaitForIsDone's own timeout or from the callback.
                    // Any other code, such as ConnectionRefused, becomes UnableToConnect.
                    if( err == SocketError.TimedOut )
                    {
                      retVal.FailureStatus = AvailablePingErrorCode.Timeout;
                    }
                    else
                    {
                      retVal.FailureStatus = AvailablePingErrorCode.UnableToConnect;
                    }
                  }

                  continue;
                }
              }
              catch( Exception)
              {
                retVal.AddRoundTripTime(null);

                if( !retVal.HasError )
                {
                  retVal.FailureStatus = AvailablePingErrorCode.UnableToConnect;
                }
                continue;
              }
              finally
              {
                timing = stopWatchBleq.Stop(false);
              }
            }
            else
            {
              // A blocking connect that is not timed. Its failures land in the outer catch.
              s.Connect( address, port );
            }
          }

          // The probe time is the send plus one receive. For example, 6 NOOP bytes sent and 120
          // received give a BufferSize of 126.
          if( useUdp || !doConnectOnly )
          {
            stopWatchBleq.Start();
            bytesSent = s.Send( TCPPING_NOOP_BUFFER_SEND );
            // Receive blocks for up to ReceiveTimeout. A timeout throws and is recorded as
            // UnableToConnect by the catch block.
            bytesRecv = s.Receive( buffer );
            timing = stopWatchBleq.Stop( false );
            retVal.BufferSize = (Int16)(bytesSent + bytesRecv);
          }

          // Converts the probe time to whole milliseconds and appends it as this attempt's round
          // trip.
          recvCountMSec = BaseWaterfallMetric.GetTimingMSec( timing, false );
          retVal.AddRoundTripTime( recvCountMSec );
        }

        /* ======================= CATCH-BLOCK ======================= */
        catch( Exception ex )
        {
          // One null entry per failed attempt keeps the round-trip entries in step with
          // PacketsSent.
          retVal.AddRoundTripTime(null);  // adding 'null' entry

          if( !retVal.HasError )
          {
            retVal.FailureStatus = AvailablePingErrorCode.UnableToConnect;
          }

          log?.Allow(LoggerLevel.Debug)?.Debug(ex, "{0} - addr={1}", (!useUdp ? "Tcp" : "Udp"), address);
        }
        /* ======================= FINALLY-BLOCK ======================= */
        finally
        {
          if( s != null )
          {
            s.Close();
          }

          // The reverse lookup happens once, in the first attempt's finally, whether or not that
          // attempt succeeded.
          if( doDnsLookup && 1 == retVal.PacketsSent)
          {
            retVal.HostName = PingUtility.DoReverseDnsLookup( address, log );
          }
        }
      }

      // The span covers all attempts, including the waits of failed ones.
      retVal.SpanMSec = BaseWaterfallMetric.GetTimingMSec( stopWatch.Stop(false) );

      return retVal;
    }

    /// <summary>
    /// Same pattern as Ping(string). When the JSON leaves Address null, the finally block always
    /// sets HostName to host.
    /// </summary>
    public static PingData UdpPing(string host, int port, Logger log, short attempts)
    {
      PingData retVal = null;

      try
      {
        IPAddress address = UrlUtility.GetIPAddressFromHost(MonitorNetworkData.IsIPv6Enabled, ref host);
        retVal = UdpPing(address, port, log, attempts);
      }
      catch( Exception )
      {
        retVal = new PingData();

        retVal.FailureStatus = AvailablePingErrorCode.UnknownHost;

        log?.Allow(LoggerLevel.Debug)?.Debug("host=" + host);
      }
      finally
      {
        if( retVal.Address == null || !retVal.Address.ToString().Equals( host ) )
        {
          retVal.HostName = host;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Hands all attempts to the external trace-route process with -trace_mode=2 and parses its
    /// JSON. Unlike Ping, this method neither sets Address nor does a reverse lookup, so those
    /// values come only from the output.
    /// </summary>
    public static PingData UdpPing(IPAddress address, int port, Logger log, short pingAttempts)
    {
      StopWatch swTiming = new StopWatch(true);
      PingData retVal = new PingData();

      if( pingAttempts == 0 )
      {
        pingAttempts = _attemptsFull;
      }

      int timeoutMSec = TimeoutMSec;
      int timeoutMSecEffective = timeoutMSec * pingAttempts;

      try
      {
        string ipv6String = MonitorNetworkData.IsIPv6Enabled ? " -6" : string.Empty;

        // Each run gets an id from NextTraceRouteUdpExeRunId. The quotes keep -host=... together
        // as one argument.
        var traceRouteArgs = string.Format(CultureInfo.InvariantCulture,
                  $" -run_id={TraceRouteUtility.NextTraceRouteUdpExeRunId(false)} " +
                    $" -json \"-host={address}\" " +
                    " -trace_mode=2 " +
                    $" -ping_ttl={_pingOptions.Ttl} " +
                    $" -port={(port != DefaultPingTcpPort ? port : 0)} " +
                    $" -timeout={timeoutMSec} " +
                    $" -attempts={pingAttempts}{ipv6String}");

        var ret = TraceRouteUtility.DoExecTraceRouteUdpProcess(traceRouteArgs, timeoutMSecEffective, pingAttempts, false, log);

        string output = ret.Item1;
        bool success = ret.Item2;

        if( success )
        {
          JsonObject bodyObj = new JsonObject();
          bodyObj.Parse( output, 0, false );
          retVal.ReadDictionary( bodyObj.DictionaryObject );
        }
        else
        {
          // As in Ping, any unsuccessful run is reported as Timeout and any exception as
          // UnknownProblem.
          retVal.FailureStatus = AvailablePingErrorCode.Timeout;
        }
      }
      catch( Exception ex )
      {
        retVal.FailureStatus = AvailablePingErrorCode.UnknownProblem;

        log?.Allow(LoggerLevel.Debug)?.Debug( ex, $"addr=\"{address}\"" );
      }
      finally
      {
        // Falls back to the locally measured elapsed time only when the JSON supplied no span.
        if( retVal.SpanMSec == 0 )
        {
          retVal.SpanMSec = BaseWaterfallMetric.GetTimingMSec( swTiming.Stop( false ) );
        }
      }

      return retVal;
    }

    /// <summary>
    /// Pairs one asynchronous connect with a waiter: ConnectCallback stores the socket error and
    /// sets the event, while WaitForIsDone blocks on it with a timeout. ResetSocket, WaitForIsDone
    /// and ConnectCallback change _socket, _error and the event under _lockObject.
    /// </summary>
    internal class TcpPingData : IDisposable
    {
      private bool _isDisposed = false;
      private Socket _socket;
      private SocketError _error;

      /// <summary>
      /// Manual-reset, so once set it stays set until ResetSocket rearms it for the next attempt.
      /// </summary>
      private ManualResetEvent _isDoneEvent = new ManualResetEvent( false );
      private object _lockObject = new Object();

      public TcpPingData( Socket s )
      {
        _socket = s;
      }

      public SocketError Error
      {
        get
        {
          lock( _lockObject )
          {
            return _error;
          }
        }
      }

      public void Dispose()
      {
        Dispose( true );
        GC.SuppressFinalize( this );
      }

      /// <summary>
      /// _isDisposed makes repeated Dispose calls harmless. The event is closed only on the
      /// disposing path.
      /// </summary>
      protected void Dispose( bool disposing )
      {
        if( !_isDisposed )
        {
          if( disposing )
          {
            _isDoneEvent.Close();
          }

          _isDisposed = true;
        }
      }

      /// <summary>
      /// Done under the lock, so a callback from the previous socket either finishes before the
      /// swap, with its Set then cleared by Reset, or runs after it and is ignored as stale.
      /// </summary>
      public void ResetSocket( Socket s )
      {
        lock( _lockObject )
        {
          _socket = s;
          _isDoneEvent.Reset();
        }
      }

      /// <summary>
      /// Returns true only when the event was set within the timeout and the stored error is
      /// Success.
      /// </summary>
      public bool WaitForIsDone( int timeoutMSec )
      {
        bool retVal = true;

        if( !_isDoneEvent.WaitOne( timeoutMSec, false ) )
        {
          // On timeout it records TimedOut and sets the event itself, leaving the same signaled
          // state a callback would.
          lock( _lockObject )
          {
            _error = SocketError.TimedOut;
            _isDoneEvent.Set();
          }
          retVal = false;
        }
        else
        {
          // Reading under the lock keeps this read from interleaving with a callback's write.
          lock( _lockObject )
          {
            retVal = _error == SocketError.Success;
          }
        }

        return retVal;
      }

      public void ConnectCallback( IAsyncResult ar )
      {
        SocketError se = SocketError.Success;
        // AsyncState is the socket passed to BeginConnect. _socket is only a fallback.
        Socket s = ar.AsyncState as Socket ?? _socket;

        try
        {
          // Ends the connect on the socket that started it.
          s.EndConnect( ar );
        }
        catch( SocketException ex )
        {
          // A SocketException keeps its specific code. Any other exception maps to the generic
          // SocketError value.
          se = ex.SocketErrorCode;
        }
        catch( Exception )
        {
          se = SocketError.SocketError;
        }
        finally
        {
          lock( _lockObject )
          {
            // If ResetSocket has already swapped in the next attempt's socket, a late callback
            // from the old socket changes nothing, so it cannot signal or fail the new attempt.
            if( s == _socket )
            {
              _error = se;
              _isDoneEvent.Set();
            }
          }
        }
      }
    }
  }
}
