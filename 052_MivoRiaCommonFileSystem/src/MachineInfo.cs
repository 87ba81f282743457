/*
 * Tracks, for one machine, which connection path to use (Wcf, NetBios or None) and when each path
 * last failed. Failure methods move the state down: a Wcf failure falls to NetBios when the
 * service allows failover and otherwise to None, while a NetBios failure goes to None.
 * CheckConnectionState moves it back up: the local machine always uses NetBios, and other machines
 * return to Wcf once the wait after the last Wcf failure has passed.
 */
using System;

namespace MivoRia.Common.FileSystem {
    public class MachineInfo : ICloneable {
        /// <summary>
        /// New instances start on Wcf until a failure is recorded.
        /// </summary>
        private FileSystemConnectionState _connectionState = FileSystemConnectionState.Wcf;

        private DateTime _lastConnectionFailureNetBiosUtc;

        private DateTime _lastConnectionFailureWcfUtc;

        private string _name;

        #region Public properties
        public FileSystemConnectionState ConnectionState {
            get { return _connectionState; }
            internal set { _connectionState = value; }
        }

        public bool IsConnectionBroken {
            get { return (_connectionState == FileSystemConnectionState.None); }
        }

        public bool IsConnectionWcf {
            get { return (_connectionState == FileSystemConnectionState.Wcf); }
        }

        public bool IsConnectionNetBios {
            get { return (_connectionState == FileSystemConnectionState.NetBios); }
        }

        public string Name {
            get {
                return (_name);
            }
            private set {
                if (value != null) {
                    // Lower-cased, so the same machine given in different case gets the same
                    // stored name.
                    _name = value.ToLowerInvariant();
                } else {
                    _name = null;
                }
            }
        }

        public DateTime LastConnectionFailureNetBiosUtc {
            get { return (_lastConnectionFailureNetBiosUtc); }
        }

        public DateTime LastConnectionFailureWcfUtc {
            get { return (_lastConnectionFailureWcfUtc); }
        }
        #endregion

        #region Public constructors
        public MachineInfo(string name) {
            Name = name;
        }

        public MachineInfo(MachineInfo copyFrom) {
            // Copies all four fields, so a clone keeps its own state and failure times apart from
            // the source.
            _name = copyFrom._name;
            _lastConnectionFailureNetBiosUtc = copyFrom._lastConnectionFailureNetBiosUtc;
            _lastConnectionFailureWcfUtc = copyFrom._lastConnectionFailureWcfUtc;
            _connectionState = copyFrom._connectionState;
        }
        #endregion

        #region Public methods
        #region ICloneable Members
        public object Clone() {
            return (new MachineInfo(this));
        }
        #endregion

        public void UpdateConnectionFailureNetBios() {
            _lastConnectionFailureNetBiosUtc = DateTime.UtcNow;
            _connectionState = FileSystemConnectionState.None;
        }

        public void UpdateConnectionFailureWcf() {
            _lastConnectionFailureWcfUtc = DateTime.UtcNow;
            _connectionState = WcfFileSystemService.UseNetBiosFailover ? FileSystemConnectionState.NetBios : FileSystemConnectionState.None;
        }

        public void CheckConnectionState() {
            // Requires a non-null name; the match on the service's machine name or "localhost"
            // ignores case.
            bool localMachine = _name.Equals(WcfFileSystemService.MachineName, StringComparison.OrdinalIgnoreCase)
                || _name.Equals("localhost", StringComparison.OrdinalIgnoreCase);

            if (localMachine) {
                _connectionState = FileSystemConnectionState.NetBios;
                return;
            }
            
            if (_connectionState != FileSystemConnectionState.Wcf) {
                var diff = DateTime.UtcNow - _lastConnectionFailureWcfUtc;
                // For example, with a 60-second wait, a Wcf failure 90 seconds ago returns the
                // state to Wcf; the NetBios failure time is not consulted.
                if (diff.TotalSeconds >= WcfFileSystemService.MinWaitForWcfRetrySec) {
                    _connectionState = FileSystemConnectionState.Wcf;
                }
            }
        }
        #endregion
    }
}
