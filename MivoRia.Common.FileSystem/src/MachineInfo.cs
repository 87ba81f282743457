/*
 * Tracks, per machine name, which file-system access route is in use and when each route last
 * failed. A machine starts on WCF. UpdateConnectionFailureWcf moves it to NetBIOS when the service
 * enables failover and to no connection otherwise, and UpdateConnectionFailureNetBios marks it
 * broken. CheckConnectionState pins the local machine to NetBIOS and otherwise restores WCF once
 * enough time has passed since the last WCF failure.
 */
using System;

namespace MivoRia.Common.FileSystem
{
    public class MachineInfo
    {
        /// <summary>
        /// New machines try WCF first.
        /// </summary>
        private FileSystemConnectionState   _connectionState        = FileSystemConnectionState.Wcf;
        /// <summary>
        /// Stay DateTime.MinValue until a failure of that route is recorded.
        /// </summary>
        private DateTime                    _lastConnectionFailureNetBiosUtc;
        private DateTime                    _lastConnectionFailureWcfUtc;
        private string                      _name;

        public FileSystemConnectionState    ConnectionState
        {
            get                             { return _connectionState; }
            internal set                    { _connectionState = value; }
        }

        public bool                         IsConnectionBroken
        {
            get                             { return _connectionState == FileSystemConnectionState.None; }
        }

        public bool                         IsConnectionWcf
        {
            get                             { return _connectionState == FileSystemConnectionState.Wcf; }
        }

        public bool                         IsConnectionNetBios
        {
            get                             { return _connectionState == FileSystemConnectionState.NetBios; }
        }

        public string                       Name
        {
            get                             { return _name; }
            // Stored lowercased with the invariant culture, so "SERVER01" becomes "server01"; null
            // stays null.
            private set
                                          { if (value != null) _name = value.ToLowerInvariant(); else _name = null; }
        }
        
        public DateTime                     LastConnectionFailureNetBiosUtc
                                            { get { return _lastConnectionFailureNetBiosUtc; } }
        
        public DateTime                     LastConnectionFailureWcfUtc
                                            { get { return _lastConnectionFailureWcfUtc; } }

        public                              MachineInfo( string name )
        {
            Name                            = name;
        }

        public void                         UpdateConnectionFailureNetBios()
        {
            _lastConnectionFailureNetBiosUtc= DateTime.UtcNow;
            // A NetBIOS failure leaves no further fallback, so the machine stays broken until
            // CheckConnectionState switches back to WCF.
            _connectionState                = FileSystemConnectionState.None;
        }

        public void                         UpdateConnectionFailureWcf()
        {
            _lastConnectionFailureWcfUtc    = DateTime.UtcNow;
            _connectionState                = WcfFileSystemService.UseNetBiosFailover ? FileSystemConnectionState.NetBios : FileSystemConnectionState.None;
        }

        /// <summary>
        /// The name must be non-null here, since it is dereferenced directly.
        /// </summary>
        public void                         CheckConnectionState()
        {
            // If local machine, always use NetBIOS.
            if (_name.Equals( WcfFileSystemService.MachineName, StringComparison.OrdinalIgnoreCase ) || _name.Equals( "localhost", StringComparison.OrdinalIgnoreCase ))
            {
                ConnectionState             = FileSystemConnectionState.NetBios;
                return;
            }

            // If connection state is Wcf, not necessary.
            if (ConnectionState != FileSystemConnectionState.Wcf)
            {
                // If minimum time elapsed since last WCF connection failed, try again.
                var timeNow                 = DateTime.UtcNow;
                // If WCF has never failed, the timestamp is still DateTime.MinValue, so the
                // elapsed time is huge and WCF is retried at once, for example after only a
                // NetBIOS failure.
                if (WcfFileSystemService.MinWaitForWcfRetrySec <= (timeNow - _lastConnectionFailureWcfUtc).TotalSeconds)
                {
                    ConnectionState         = FileSystemConnectionState.Wcf;
                }
            }
        }
    }
}
