/*
 * Holds one WinHttp object together with per-connection state that is reused across requests: a
 * host-to-connection-index map, cookies keyed by name, an in-use flag and the current host data.
 * After a request, Update merges the WinHttp's cookies and fills a waterfall metric's connection
 * index and address from the host data. Clear(false) only frees the object for reuse, while Close
 * releases it from its host data, wipes all state and then closes or cancels the WinHttp.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class WinHttpConnectionData
    {
        #region Public properties

        public IDictionary<string, HarCookie> DictionaryCookies { get { return _dictionaryCookies; } }
        public WinHttpHostData HostData { get { return _hostData; } set { _hostData = value; } }
        public bool IsInUse { get { return _isInUse; } set { _isInUse = value; } }
        public WinHttp WinHttpObject { get { return _winHttpObject; } }

        #endregion

        #region Private fields

        private Dictionary<string, short> _dictionaryHostToConnectionIndex = new Dictionary<string, short>();
        private Dictionary<string, HarCookie> _dictionaryCookies = new Dictionary<string, HarCookie>();
        private bool _isInUse = false;
        private WinHttp _winHttpObject = null;
        private WinHttpHostData _hostData = null;
        #endregion Private fields

        #region Constructors

        public WinHttpConnectionData() :
            this(null)
        {
        }

        public WinHttpConnectionData(WinHttp winHttp)
        {
            // A null argument gets a new WinHttp, so WinHttpObject is never null after
            // construction, which Close relies on when it calls Close or Cancel.
            _winHttpObject = (winHttp != null) ? winHttp : new WinHttp();
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// An unknown host returns false with connectionIndex 0; a null host makes the dictionary
        /// throw ArgumentNullException, unlike AssignConnectionIndexByHost, which ignores null.
        /// </summary>
        public bool GetConnectionIndexByHost(string host, out short connectionIndex)
        {
            return (_dictionaryHostToConnectionIndex.TryGetValue(host, out connectionIndex));
        }

        public void Clear(bool fullClear)
        {
            _isInUse = false;

            if (fullClear)
            {
                _dictionaryHostToConnectionIndex.Clear();
                _dictionaryCookies.Clear();

                _hostData = null;
            }
        }

        /// <summary>
        /// One value drives the URL time limit and both the connect and receive timeouts: 30 s
        /// gives 30000 ms each. The product is an int, so maxTimeSec must stay at or below
        /// 2,147,483.
        /// </summary>
        public void SetWinHttpOverrides(int maxTimeSec, bool ignoreFileSizeLimits)
        {
            if (_winHttpObject != null)
            {
                _winHttpObject.MaxUrlTimeSecOverride = maxTimeSec;
                _winHttpObject.MaxBytesPerUrlOverride = (ignoreFileSizeLimits) ? Int32.MaxValue : 0;

                // Set the overrides to test timeout...
                int mSec = maxTimeSec * 1000;

                _winHttpObject.ConnectTimeoutMSecOverride = mSec;
                _winHttpObject.ReceiveTimeoutMSecOverride = mSec;
            }
        }

        public void Close(bool doCancel)
        {
            // Release runs before Clear(true) because Clear sets _hostData to null, after which
            // ReleaseConnection would do nothing.
            ReleaseConnection();
            Clear(true);

            if (!doCancel)
                _winHttpObject.Close();
            else
                _winHttpObject.Cancel();
        }

        public void AssignConnectionIndexByHost(string host, short connectionIndex)
        {
            if (host != null)
            {
                _dictionaryHostToConnectionIndex[host] = connectionIndex;
            }
        }

        /// <summary>
        /// Cookies are merged even without host data. A metric whose ConnectionIndex is still 0 and
        /// that is not a DNS or connection error takes the host's assigned index, so 0 becomes 3
        /// when the host maps to 3, while a metric already at 2 keeps 2. Address is filled only
        /// when it is null.
        /// </summary>
        public void Update(WinHttp winHttp, SyntheticNodeWaterfallMetric metric)
        {
            WinHttpHostData.AddCookies(_dictionaryCookies, winHttp);

            if (_hostData != null)
            {
                _hostData.Update(winHttp);

                if ((metric.ConnectionIndex == 0) && // This should prevent us from overwriting the 'connection index'?
                    (!metric.IsDnsOrConnectionError) &&
                    (GetConnectionIndexByHost(_hostData.Host, out short connIndex)))
                {
                    metric.ConnectionIndex = connIndex;
                }

                if (metric.Address == null)
                {
                    metric.Address = _hostData.Address;
                }
            }
        }

        public void AddCookies(IDictionary<string, HarCookie> dictionaryCookies)
        {
            foreach (var kvp in dictionaryCookies)
            {
                string cookieName = kvp.Key;
                HarCookie existingCookie;

                if (!_dictionaryCookies.TryGetValue(cookieName, out existingCookie))
                {
                    // The first value wins: a name already present keeps its existing cookie, and
                    // a new name stores a new HarCookie built from the incoming one.
                    _dictionaryCookies.Add(cookieName, new HarCookie(kvp.Value));
                }
            }
        }

        public void ReleaseConnection()
        {
            if (_hostData != null)
            {
                _hostData.ReleaseConnection(this);
            }
        }

        #endregion Public methods
    }
}
