/*
 * Holds the phase durations of a HAR timing entry, each as an optional integer so an unset phase
 * can be told apart from a recorded one. JSON reading and writing go through a dictionary keyed by
 * full phase names, with one-letter forms also accepted on read. The TimeMSec properties and
 * TotalTimeMSec pass each stored value through ConvertTimingToSyntheticNodeTiming, which turns
 * nulls and negatives into 0 and zeros into -1. Read and Randomize both start with Clear, so every
 * phase they do not set ends up null.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

using MivoRia.Common.Shared;

namespace MivoRia.Common.Core.Har
{
    public class HarTimings : IEquatable<HarTimings>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        public const string RandomizeHasValueKey = "HarTimings.HasValue";
        public const string RandomizeBlockedKey = "HarTimings.Blocked";
        public const string RandomizeDnsKey = "HarTimings.Dns";
        public const string RandomizeConnectKey = "HarTimings.Connect";
        public const string RandomizeSendKey = "HarTimings.Send";
        public const string RandomizeWaitKey = "HarTimings.Wait";
        public const string RandomizeReceiveKey = "HarTimings.Receive";
        public const string RandomizeSslKey = "HarTimings.Ssl";

        internal const string JsonParentKeyTimings = "timings";
        internal const string JsonParentKeyTimingsAbbreviated = "ti";
        internal const string JsonKeyBlocked = "blocked";
        internal const string JsonKeyBlockedAbbreviated = "b";
        internal const string JsonKeyDns = "dns";
        internal const string JsonKeyDnsAbbreviated = "d";
        internal const string JsonKeyConnect = "connect";
        internal const string JsonKeyConnectAbbreviated = "c";
        internal const string JsonKeySend = "send";
        internal const string JsonKeySendAbbreviated = "s";
        internal const string JsonKeyWait = "wait";
        internal const string JsonKeyWaitAbbreivated = "w";
        internal const string JsonKeyReceive = "receive";
        internal const string JsonKeyReceiveAbbreviated = "r";
        internal const string JsonKeySsl = "ssl";
        internal const string JsonKeySslAbbreviated = "l";

        /// <summary>
        /// Null means the phase was not recorded; a value, including -1 or 0, is kept exactly as
        /// given by a setter or the constructor.
        /// </summary>
        private int? _blocked;
        private int? _dns;
        private int? _connect;
        private int? _send;
        private int? _wait;
        private int? _receive;
        private int? _ssl;

        /// <summary>
        /// One boolean parameter decides, separately for each phase during Randomize, whether that
        /// phase gets a value at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasValue = new BooleanRandomizeParameter(RandomizeHasValueKey);
        /// <summary>
        /// Blocked, dns, connect and ssl ranges start at -1, so a randomized phase can carry -1,
        /// while send, wait and receive start at 0.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBlocked = new RandomizeParameter(RandomizeBlockedKey, -1, 1000);
        private static readonly RandomizeParameter RandomizeDns = new RandomizeParameter(RandomizeDnsKey, -1, 10000);
        private static readonly RandomizeParameter RandomizeConnect = new RandomizeParameter(RandomizeConnectKey, -1, 30000);
        private static readonly RandomizeParameter RandomizeSend = new RandomizeParameter(RandomizeSendKey, 0, 1000);
        private static readonly RandomizeParameter RandomizeWait = new RandomizeParameter(RandomizeWaitKey, 0, 10000);
        private static readonly RandomizeParameter RandomizeReceive = new RandomizeParameter(RandomizeReceiveKey, 0, 20000);
        private static readonly RandomizeParameter RandomizeSsl = new RandomizeParameter(RandomizeSslKey, -1, 10000);

        public int? Blocked
        {
            get { return _blocked; }
            set { _blocked = value; }
        }

        /// <summary>
        /// Goes through the int conversion with -1 allowed, so a stored 0 reports -1 and a stored
        /// negative reports 0.
        /// </summary>
        public int BlockedTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_blocked); }
        }

        public int? Dns
        {
            get { return _dns; }
            set { _dns = value; }
        }

        public int DnsTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_dns); }
        }

        public int? Connect
        {
            get { return _connect; }
            set { _connect = value; }
        }

        public int ConnectTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_connect); }
        }

        public int? Send
        {
            get { return _send; }
            set { _send = value; }
        }

        public int SendTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_send); }
        }

        public int? Wait
        {
            get { return _wait; }
            set { _wait = value; }
        }

        public int WaitTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_wait); }
        }

        public int? Receive
        {
            get { return _receive; }
            set { _receive = value; }
        }

        public int ReceiveTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_receive); }
        }

        public int? Ssl
        {
            get { return _ssl; }
            set { _ssl = value; }
        }

        public int SslTimeMSec
        {
            get { return ConvertTimingToSyntheticNodeTiming(_ssl); }
        }

        /// <summary>
        /// Sums the converted values, not the raw ones, so a phase stored as 0 subtracts one and a
        /// null or negative phase adds nothing; for example blocked 0, wait 100 and receive 50 with
        /// the rest null give -1 + 100 + 50 = 149.
        /// </summary>
        public int TotalTimeMSec
        {
            get { return BlockedTimeMSec + DnsTimeMSec + ConnectTimeMSec + SslTimeMSec + SendTimeMSec + WaitTimeMSec + ReceiveTimeMSec; }
        }

        public HarTimings() { }

        public HarTimings(int? blocked, int? dns, int? connect, int? ssl, int? send, int? wait, int? receive)
        {
            _blocked = blocked;
            _dns = dns;
            _connect = connect;
            _ssl = ssl;
            _send = send;
            _wait = wait;
            _receive = receive;
        }

        /// <summary>
        /// A null timing converts to 0; otherwise the value goes through the int overload, which
        /// allows -1.
        /// </summary>
        public static int ConvertTimingToSyntheticNodeTiming(int? timing)
        {
            int synthetic = 0;
            if (timing.HasValue)
                synthetic = ConvertTimingToSyntheticNodeTiming(timing.Value);

            return synthetic;
        }

        /// <summary>
        /// Same as the nullable overload above but passes allowMinusOne through; null still gives
        /// 0.
        /// </summary>
        public static int ConvertTimingToSyntheticNodeTiming(int? timing, bool allowMinusOne)
        {
            int synthetic = 0;
            if (timing.HasValue)
                synthetic = ConvertTimingToSyntheticNodeTiming(timing.Value, allowMinusOne);
            
            return synthetic;
        }

        /// <summary>
        /// Defaults allowMinusOne to true, which is the path every TimeMSec property ends up on.
        /// </summary>
        public static int ConvertTimingToSyntheticNodeTiming(int timing)
        {
            int synthetic = ConvertTimingToSyntheticNodeTiming(timing, true);
            return synthetic;
        }

        /// <summary>
        /// With allowMinusOne true, positive values pass through, zero becomes -1 and negatives
        /// become 0: 250 gives 250, 0 gives -1 and -1 gives 0. With allowMinusOne false only
        /// positive values pass through and everything else, zero included, becomes 0.
        /// </summary>
        public static int ConvertTimingToSyntheticNodeTiming(int timing, bool allowMinusOne)
        {
            int synthetic = 0;

            if (allowMinusOne) {
                if (0 <= timing)
                    synthetic = (0 < timing) ? timing : -1;
            }
            else if (0 < timing)
                synthetic = timing;

            return synthetic;
        }

        /// <summary>
        /// Creates the dictionary and wraps it in writer before filling it, so the entries added
        /// afterwards land in the returned object. Only phases with a value are written, always
        /// under their full key names, so null phases are absent from the output rather than
        /// written as null.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>(5);
            writer = new JsonObject(dict);

            if (_blocked.HasValue)
                dict[JsonKeyBlocked] = new JsonObject(_blocked.Value);
            if (_dns.HasValue)
                dict[JsonKeyDns] = new JsonObject(_dns.Value);
            if (_connect.HasValue)
                dict[JsonKeyConnect] = new JsonObject(_connect.Value);
            if (_send.HasValue)
                dict[JsonKeySend] = new JsonObject(_send.Value);
            if (_wait.HasValue)
                dict[JsonKeyWait] = new JsonObject(_wait.Value);
            if (_receive.HasValue)
                dict[JsonKeyReceive] = new JsonObject(_receive.Value);
            if (_ssl.HasValue)
                dict[JsonKeySsl] = new JsonObject(_ssl.Value);
        }

        /// <summary>
        /// Clearing first means any phase missing from the input ends up null instead of keeping an
        /// older value.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();

            JsonObject value;

            IDictionary<string, JsonObject> dict = reader.DictionaryObject;
            if (null != dict)
            {
                // The one-letter key is tried first and wins when both forms are present. A value
                // of 0 is skipped and the phase stays null, so writing a 0 and reading it back
                // yields null; Equals treats the two as the same.
                if (dict.TryGetValue(JsonKeyBlockedAbbreviated, out value) || dict.TryGetValue(JsonKeyBlocked, out value))
                {
                    if (0 != value.IntegerObject)
                        _blocked = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeyDnsAbbreviated, out value) || dict.TryGetValue(JsonKeyDns, out value))
                {
                    if (0 != value.IntegerObject)
                        _dns = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeyConnectAbbreviated, out value) || dict.TryGetValue(JsonKeyConnect, out value))
                {
                    if (0 != value.IntegerObject)
                        _connect = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeySendAbbreviated, out value) || dict.TryGetValue(JsonKeySend, out value))
                {
                    if (0 != value.IntegerObject)
                        _send = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeyWaitAbbreivated, out value) || dict.TryGetValue(JsonKeyWait, out value))
                {
                    if (0 != value.IntegerObject)
                        _wait = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeyReceiveAbbreviated, out value) || dict.TryGetValue(JsonKeyReceive, out value))
                {
                    if (0 != value.IntegerObject)
                        _receive = (int)value.IntegerObject;
                }

                if (dict.TryGetValue(JsonKeySslAbbreviated, out value) || dict.TryGetValue(JsonKeySsl, out value))
                {
                    if (0 != value.IntegerObject)
                        _ssl = (int)value.IntegerObject;
                }
            }
        }

        /// <summary>
        /// Each phase is compared through GetValueOrDefault, so a null phase equals one set to 0,
        /// matching how Read turns 0 into null.
        /// </summary>
        public bool Equals(HarTimings other)
        {
            bool result = _blocked.GetValueOrDefault().Equals(other._blocked.GetValueOrDefault()) && _dns.GetValueOrDefault().Equals(other._dns.GetValueOrDefault()) && _connect.GetValueOrDefault().Equals(other._connect.GetValueOrDefault()) &&
                _send.GetValueOrDefault().Equals(other._send.GetValueOrDefault()) && _wait.GetValueOrDefault().Equals(other._wait.GetValueOrDefault()) && _receive.GetValueOrDefault().Equals(other._receive.GetValueOrDefault()) &&
                _ssl.GetValueOrDefault().Equals(other._ssl.GetValueOrDefault());

            return result;
        }

        /// <summary>
        /// Starts from Clear and then, for each phase in turn, draws the shared has-value boolean
        /// before drawing a value from that phase's range, so any subset of phases may come out
        /// null.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _blocked = RandomizeUtility.RandomInt(parameters, RandomizeBlocked);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _dns = RandomizeUtility.RandomInt(parameters, RandomizeDns);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _connect = RandomizeUtility.RandomInt(parameters, RandomizeConnect);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _ssl = RandomizeUtility.RandomInt(parameters, RandomizeSsl);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _send = RandomizeUtility.RandomInt(parameters, RandomizeSend);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _wait = RandomizeUtility.RandomInt(parameters, RandomizeWait);
            
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasValue))
                _receive = RandomizeUtility.RandomInt(parameters, RandomizeReceive);
        }

        /// <summary>
        /// Resets every phase to null, the unset state that Write omits and that Equals treats as
        /// 0.
        /// </summary>
        public void Clear()
        {
            _blocked = null;
            _dns = null;
            _connect = null;
            _send = null;
            _wait = null;
            _receive = null;
            _ssl = null;
        }
    }
}
