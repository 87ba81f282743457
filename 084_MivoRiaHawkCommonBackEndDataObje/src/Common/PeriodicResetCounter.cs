namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Default class used to increment current period.
    /// It will give the ability to reset the counter back to zero at the beginning of each period.
    /// </summary>
    public class PeriodicResetCounter : BaseVersionedData, IBinaryReaderWriter, IEquatable< PeriodicResetCounter >, IRandomize
    {
        /// <summary>
        /// Prefix shared by the randomize keys below, so each key reads as
        /// "PeriodicResetCounter.&lt;Field&gt;".
        /// </summary>
        const string ClassName = "PeriodicResetCounter";
        
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCurrentPeriodCountKey = ClassName + ".CurrentPeriodCount";
        public const string RandomizeLastResetTimestampUtcKey = ClassName + ".LastResetTimestampUtc";
        public const string RandomizePerPeriodLimitKey = ClassName + ".PerPeriodLimit";

        readonly static RandomizeParameter RandomizeVersion = new (RandomizeVersionKey, 1);
        readonly static RandomizeParameter RandomizeCurrentPeriodCount = new (RandomizeCurrentPeriodCountKey, 1, 10);
        readonly static RandomizeParameter RandomizeLastResetTimestampUtc = new (RandomizeLastResetTimestampUtcKey, 0, 100);
        readonly static RandomizeParameter RandomizePerPeriodLimit = new (RandomizePerPeriodLimitKey, 1, 10);

        DateTime _lastResetTimestampUtc = DateTime.UtcNow;
        int _currentPeriodCount;
        int _perPeriodLimit = 1;
        bool _limitExceeded;
        object _lock = new ();
        int _resetSeconds = 60;

        /// <summary>
        /// Gets or sets the counter limit per period.
        /// </summary>
        public int PerPeriodLimit { get => _perPeriodLimit; set => _perPeriodLimit = value; }

        /// <summary>
        /// Gets or sets the current period count.
        /// </summary>
        public int CurrentPeriodCount { get {lock (_lock) return _currentPeriodCount; } set {lock (_lock) _currentPeriodCount = value; } }

        /// <summary>
        /// Gets or sets the last timestamp in UTC that the period has been reset.
        /// This is useful for dumping out data at regular intervals.
        /// </summary>
        public DateTime LastResetTimestampUtc { get {lock (_lock) return _lastResetTimestampUtc; } set {lock (_lock) _lastResetTimestampUtc = value; } }

        /// <summary>
        /// Gets the current version of the binary format.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Skips the range checks of the two-argument constructor, so a zero or negative period is
        /// accepted here and the limit stays at its default of 1.
        /// </summary>
        public PeriodicResetCounter( int resetSeconds )
        {
            _resetSeconds = resetSeconds;
        }

        /// <summary>
        /// Constructor with initialized values.
        /// </summary>
        /// <param name="perPeriodLimit"></param>
        public PeriodicResetCounter(int perPeriodLimit, int resetSeconds)
        {
            if (resetSeconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(resetSeconds), "must be greater than 0 seconds.");

            if (perPeriodLimit <= 0)
                throw new ArgumentOutOfRangeException(nameof(perPeriodLimit), "must be greater than 0.");
            
            _resetSeconds = resetSeconds;
            _perPeriodLimit = perPeriodLimit;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <remarks>
        /// This copy constructor is not usable via reflection.
        /// </remarks>
        /// <param name="copyFrom"></param>
        public PeriodicResetCounter(PeriodicResetCounter copyFrom)
        {
            //PROPERTIES
            _limitExceeded = copyFrom._limitExceeded;
            // The lock object is not copied; the copy gets its own, so the two instances never
            // block each other.
            _resetSeconds = copyFrom._resetSeconds;

            //IO
            _lastResetTimestampUtc = copyFrom._lastResetTimestampUtc;
            _currentPeriodCount = copyFrom._currentPeriodCount;
            _perPeriodLimit = copyFrom._perPeriodLimit;
        }

        /// <summary>
        /// Gets a map of parameters to support IRandomize
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary< string, RandomizeParameter > GetVersionParameters(byte version, IDictionary< string, RandomizeParameter > parameters)
        {
            // Picks the randomize parameters for the given format version, keyed by the version
            // key above.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Increments the current period counter.
        /// </summary>
        public bool Increment()
        {
            // The check of the exceeded flag and the increment must happen under one lock, or two
            // threads could both count past the limit.
            lock ( _lock )
            {
                // Once the limit is reached, further calls return false and leave the count
                // unchanged until Reset clears the flag.
                bool incrementCounter = !_limitExceeded;
                // The call that reaches the limit still counts and returns true. With a limit of
                // 3, calls one to three return true and the fourth returns false.
                if (incrementCounter && ++_currentPeriodCount >= _perPeriodLimit)
                {
                    _limitExceeded = true;
                }
                return incrementCounter;
            }
        }

        /// <summary>
        /// Increments based on a record as a response can contain multiple frgments and each one must count
        /// as a separate counter instead of just one.
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public bool Increment(MivoRia.Hawk.Common.BackEndDataObjects.RealUser.GlimpseFlexRecord record)
        {
            // Each fragment in the record counts as one unit, so one record can add several to the
            // count.
            var listFlexData = record.ListFlexData;

            var fragmentCount = listFlexData.Count;
            lock ( _lock )
            {
                bool incrementCounter = !_limitExceeded;
                if (incrementCounter)
                {
                    var perPeriodRemaining = _perPeriodLimit - _currentPeriodCount;
                    if ( 0 < perPeriodRemaining )
                    {
                        // The whole record is counted even when it overshoots. With a limit of 10,
                        // a count of 8 and 5 fragments, the count becomes 13, the call returns
                        // true and the flag is set.
                        var fragmentRemaining = perPeriodRemaining - fragmentCount;
                        _currentPeriodCount += fragmentCount;
                        // A record that lands exactly on the limit leaves the flag clear; the next
                        // call finds no room left and sets it there.
                        if( 0 > fragmentRemaining )
                            _limitExceeded = true;
                    }
                    else
                    {
                        // No room was left, so the record is refused and the count stays as it
                        // was.
                        incrementCounter = false;
                        _limitExceeded = true;
                    }
                }

                return incrementCounter;
            }
        }

        /// <summary>
        /// Decrements the current period counter.
        /// </summary>
        public void Decrement()
        {
            lock ( _lock )
            {
                // The count never drops below zero, so extra calls at zero do nothing.
                if (_currentPeriodCount > 0)
                {
                    // The flag is worked out again from the new count. It clears once the count
                    // falls below the limit, so the counter accepts again.
                    _limitExceeded = --_currentPeriodCount >= _perPeriodLimit;
                }
            }
        }

        /// <summary>
        /// Possibly resets the period counter if the minResetAge is beyond
        /// this object's LastResetTimestampUtc with Period.
        /// </summary>
        /// <param name="minResetAge"></param>
        public bool Reset( DateTime minResetAge )
        {
            lock ( _lock )
            {
                // The stored timestamp is the point from which a reset is allowed, not the time of
                // the last reset; calls before that point do nothing.
                bool resetPeriodCounter = _lastResetTimestampUtc <= minResetAge;
                if (resetPeriodCounter)
                {
                    // The next reset is allowed one period after the given time. With 60 seconds
                    // and a reset at 12:00:00, the next call that can reset must pass 12:01:00 or
                    // later.
                    _lastResetTimestampUtc = minResetAge.AddSeconds(_resetSeconds);
                    _currentPeriodCount = 0;
                    _limitExceeded = false;
                }
                return resetPeriodCounter;
            }
        }

        /// <summary>
        /// Performs a clone of another object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The lock keeps the copy from seeing a half-updated count and timestamp.
            lock ( _lock )
                return new PeriodicResetCounter( this );
        }

        /// <summary>
        /// Reads the object in binary format
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // The field order must match Write: limit, then timestamp, then count. The limit is
            // read before the lock is taken.
            _perPeriodLimit =
                reader.ReadInt32();

            lock ( _lock )
            {
                _lastResetTimestampUtc = BinaryFileUtility.ReadDateTime(reader);
                _currentPeriodCount = reader.ReadInt32();
                // The flag is not stored in the binary form, so it is worked out again from the
                // count and limit just read.
                _limitExceeded = _currentPeriodCount >= _perPeriodLimit;
            }
        }

        /// <summary>
        /// Writes the object in binary format
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // The reset period and the flag are never written, so a read object keeps its own
            // reset period.
            writer.Write( _perPeriodLimit );

            lock ( _lock )
            {
                BinaryFileUtility.WriteDateTime(writer, _lastResetTimestampUtc);
                writer.Write(_currentPeriodCount);
            }
        }

        /// <summary>
        /// Gets the object in descriptive HTML format.
        /// </summary>
        /// <param name="format">HTML only for now</param>
        /// <param name="itemName"></param>
        /// <param name="periodLength"></param>
        /// <returns></returns>
        public string GetMonitorContent(MonitorFormat format, string itemName = "Items", string periodLength = "Hour")
        {
            var html = new HtmlWriter();

            html.TableKeyValueRecord("Max-" + itemName + "-per-" + periodLength, _perPeriodLimit);

            lock (_lock)
            {
                html.TableKeyValueRecord("Current-" + periodLength + "-" + itemName, _currentPeriodCount);
                html.TableKeyValueRecord("Is-Limit-Exceeded?", _limitExceeded);
                // A timestamp of DateTime.MinValue is left out of the output.
                if (!_lastResetTimestampUtc.Equals(DateTime.MinValue))
                {
                    html.TableKeyValueRecord("Last-" + itemName + "-Reset-Timestamp (UTC)", DateTimeUtility.GetString(_lastResetTimestampUtc, DateTimeUtility.Format.Standard));
                }
            }

            return html.ToString();
        }

        /// <summary>
        /// IEquatable.Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(PeriodicResetCounter other)
        {
            lock ( _lock )
            {
                // Compares count, timestamp and limit as well as the base data; the reset period
                // and the flag are not part of equality.
                return base.Equals(other)
                    && _currentPeriodCount.Equals(other._currentPeriodCount)
                    && _lastResetTimestampUtc.Equals(other._lastResetTimestampUtc)
                    && _perPeriodLimit.Equals(other._perPeriodLimit);
            }
        }

        /// <summary>
        /// Interface IRandomize method
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary< string, RandomizeParameter > parameters)
        {
            lock ( _lock )
            {
                // Fills the fields with random values for tests within the ranges above, for
                // example a count from 1 to 10.
                Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
                _currentPeriodCount = RandomizeUtility.RandomInt(parameters, RandomizeCurrentPeriodCount);
                _lastResetTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastResetTimestampUtc);
                _perPeriodLimit = RandomizeUtility.RandomInt(parameters, RandomizePerPeriodLimit);
            }
        }

    }
}
