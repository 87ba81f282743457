using MivoRia.Common.Core.Randomize;
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
  /// <summary>
  /// Object to track a counter of any value across a periodically reset time window.
  /// </summary>
  public class PeriodicResetCounter : BaseVersionedData, IBinaryReaderWriter, IEquatable<PeriodicResetCounter>, IRandomize
  {
    #region Constants, Enumerations, and Structures

    // ReSharper disable NotAccessedField.Local
    private const string ClassName = "PeriodicResetCounter";

    /// <summary>
    /// The current version of the class.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeCurrentPeriodCount = new RandomizeParameter(RandomizeCurrentPeriodCountKey, 1, 10);
    private static readonly RandomizeParameter RandomizeLastResetTimestampUtc = new RandomizeParameter(RandomizeLastResetTimestampUtcKey, 0, 100);
    private static readonly RandomizeParameter RandomizePerPeriodLimit = new RandomizeParameter(RandomizePerPeriodLimitKey, 1, 10);

    /// <summary>
    /// Randomize version key.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";

    /// <summary>
    /// Randomize current period count key.
    /// </summary>
    public const string RandomizeCurrentPeriodCountKey = ClassName + ".CurrentPeriodCount";

    /// <summary>
    /// Randomize last reset timestamp UTC key.
    /// </summary>
    public const string RandomizeLastResetTimestampUtcKey = ClassName + ".LastResetTimestampUtc";

    /// <summary>
    /// Randomize per period limit key.
    /// </summary>
    public const string RandomizePerPeriodLimitKey = ClassName + ".PerPeriodLimit";

    #endregion

    #region Fields

    /// <summary>
    /// A new counter's window counts as starting now, so Reset fails until the caller's cutoff
    /// reaches this time.
    /// </summary>
    private DateTime _lastResetTimestampUtc = DateTime.UtcNow;
    private int _currentPeriodCount;
    private int _perPeriodLimit = 1;
    private bool _limitExceeded;
    private object _lock = new object();
    private int _resetSeconds = 60;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the current version of the class.
    /// </summary>
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    /// <summary>
    /// Gets or sets the per period limit.
    /// </summary>
    public int PerPeriodLimit
    {
      // Unlike the count and the timestamp, the limit is read and written without the lock.
      get { return _perPeriodLimit; }
      set { _perPeriodLimit = value; }
    }

    /// <summary>
    /// Gets or sets the current period count.
    /// </summary>
    public int CurrentPeriodCount
    {
      get
      {
        lock (_lock)
        {
          return _currentPeriodCount;
        }
      }
      set
      {
        lock (_lock)
        {
          _currentPeriodCount = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the last reset timestamp UTC.
    /// </summary>
    public DateTime LastResetTimestampUtc
    {
      get
      {
        lock (_lock)
        {
          return _lastResetTimestampUtc;
        }
      }
      set
      {
        lock (_lock)
        {
          _lastResetTimestampUtc = value;
        }
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Create a counter with the given reset period.
    /// </summary>
    /// <param name="resetSeconds">The reset seconds.</param>
    public PeriodicResetCounter(int resetSeconds)
    {
      // This overload does no range check, and the limit keeps its default of 1.
      _resetSeconds = resetSeconds;
    }

    /// <summary>
    /// Create a locking object with a defined maximum count per period.  If method exceeds per period limit
    /// then always return false until reset.
    /// </summary>           
    /// <param name="perPeriodLimit">Per limit value.</param>             
    /// <param name="resetSeconds">The reset seconds.</param>
    public PeriodicResetCounter(int perPeriodLimit, int resetSeconds)
    {
      if (resetSeconds <= 0)
      {
        throw new ArgumentOutOfRangeException("resetSeconds", "must be greater than 0 seconds.");
      }

      if (perPeriodLimit <= 0)
      {
        throw new ArgumentOutOfRangeException("perPeriodLimit", "must be greater than 0.");
      }

      _resetSeconds = resetSeconds;
      _perPeriodLimit = perPeriodLimit;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodicResetCounter" /> class.
    /// </summary>
    /// <param name="copyFrom">The copy from.</param>
    public PeriodicResetCounter(PeriodicResetCounter copyFrom)
    {
      _limitExceeded = copyFrom._limitExceeded;
      _resetSeconds = copyFrom._resetSeconds;
      _lastResetTimestampUtc = copyFrom._lastResetTimestampUtc;
      _currentPeriodCount = copyFrom._currentPeriodCount;
      _perPeriodLimit = copyFrom._perPeriodLimit;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the version parameters.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Attempts to increment the current period count if the limit has not been exceeded.
    /// </summary>
    /// <returns>True if increment was successful otherwise false if limit exceeded.</returns>
    public bool Increment()
    {
      lock (_lock)
      {
        bool retValue = !_limitExceeded;
        if (retValue)
        {
          // Example with a limit of 3: the first three calls return true, and the third also sets
          // the flag. The fourth call returns false until Reset or Decrement clears the flag.
          if (++_currentPeriodCount >= _perPeriodLimit)
          {
            _limitExceeded = true;
          }
        }
        return retValue;
      }
    }

    /// <summary>
    /// Increments the specified records flex records.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <returns>Whether incrementing the counter is allowed or not.
    /// False if per period limit has been exceeded.</returns>
    public bool Increment(GlimpseFlexRecord record)
    {
      // The record is read outside the lock, and a null record throws here.
      int flexRecordCount = record.ListFlexData.Count;
      lock (_lock)
      {
        bool retValue = !_limitExceeded;
        if (retValue)
        {
          // Example: limit 10, count 8, a record with 5 items. Space is 2, so the record is
          // accepted and the count becomes 13. The difference is -3, so later calls are refused.
          // When no space is left, the whole record is refused and nothing is added.
          int spaceAvailable = _perPeriodLimit - _currentPeriodCount;
          if (spaceAvailable > 0)
          {
            int difference = spaceAvailable - flexRecordCount;
            _currentPeriodCount += flexRecordCount;

            // if > 1 item does difference exceed limit
            // Allow that RUM record to pass through, but set the limit has been exceeded 
            // flag so new events off the buffer will no longer come in.
            if (difference < 0)
            {
              _limitExceeded = true;
            }
          }
          else // space available is <= 0
          {
            retValue = false;
            _limitExceeded = true;
          }
        }

        return retValue;
      }
    }

    /// <summary>
    /// Decrements the current period count if it is greater than zero.
    /// </summary>
    public void Decrement()
    {
      lock (_lock)
      {
        if (_currentPeriodCount > 0)
        {
          // The flag is recomputed rather than cleared. A count still at or above the limit stays
          // exceeded; going from exactly the limit to one below it reopens the counter.
          _limitExceeded = (--_currentPeriodCount >= _perPeriodLimit);
        }
      }
    }

    /// <summary>
    /// Attempts to reset the period's start time window if the minutes have elapsed.
    /// </summary>
    /// <param name="minResetAge">The minimum reset age.</param>
    /// <returns>True if reset successful otherwise false since minutes have not elapsed.</returns>
    public bool Reset(DateTime minResetAge)
    {
      lock (_lock)
      {
        // minResetAge is a cutoff: a reset happens only once the stored time is at or before it.
        // The stored time then moves to the cutoff plus resetSeconds. Example: with 60 seconds and
        // a cutoff of 12:00:00, it stores 12:01:00, and a later call with a cutoff of 12:00:30
        // returns false.
        bool retValue = (_lastResetTimestampUtc <= minResetAge);
        if (retValue)
        {
          _lastResetTimestampUtc = minResetAge.AddSeconds(_resetSeconds);
          // The count and the flag are cleared together so that Increment accepts items again
          // straight away.
          _currentPeriodCount = 0;
          _limitExceeded = false;
        }
        return retValue;
      }
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      // The source lock is held so the copy constructor sees a consistent count, timestamp and
      // flag.
      lock (_lock)
      {
        return new PeriodicResetCounter(this);
      }
    }

    /// <summary>
    /// Reads from the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public override void Read(System.IO.BinaryReader reader)
    {
      // The field order (limit, timestamp, count) must match Write. Neither Read nor Write calls
      // the base, so this stream holds no version. The flag is not stored; it is rebuilt from the
      // count and the limit.
      _perPeriodLimit = reader.ReadInt32();
      lock (_lock)
      {
        _lastResetTimestampUtc = BinaryFileUtility.ReadDateTime(reader);
        _currentPeriodCount = reader.ReadInt32();
        // Rebuilding the flag this way gives the same state Increment would have left after
        // reaching the count.
        _limitExceeded = (_currentPeriodCount >= _perPeriodLimit);
      }
    }

    /// <summary>
    /// Writes to the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    public override void Write(System.IO.BinaryWriter writer)
    {
      // The reset period and the flag are not written, so a counter that is read back keeps the
      // reset period from its constructor.
      writer.Write(_perPeriodLimit);
      lock (_lock)
      {
        BinaryFileUtility.WriteDateTime(writer, _lastResetTimestampUtc);
        writer.Write(_currentPeriodCount);
      }
    }

    /// <summary>
    /// Gets the monitor content.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="itemName">Name of the item e.g. Nodes, Machines, Targets.</param>
    /// <param name="periodLength">Length of the period seconds, minutes, hours, days.</param>
    /// <returns></returns>
    public string GetMonitorContent(MonitorFormat format, string itemName = "Items", string periodLength = "Hour")
    {
      HtmlWriter monitorWriter = new HtmlWriter();

      monitorWriter.TableKeyValueRecord("Max-" + itemName + "-per-" + periodLength, _perPeriodLimit);

      lock (_lock)
      {
        monitorWriter.TableKeyValueRecord("Current-" + periodLength + "-" + itemName, _currentPeriodCount);
        monitorWriter.TableKeyValueRecord("Is-Limit-Exceeded?", _limitExceeded);
        // MinValue is treated as "never set", and the timestamp row is left out.
        if (!_lastResetTimestampUtc.Equals(DateTime.MinValue))
        {
          monitorWriter.TableKeyValueRecord("Last-" + itemName + "-Reset-Timestamp (UTC)", DateTimeUtility.GetString(_lastResetTimestampUtc, DateTimeUtility.Format.MonitorFormat));
        }
      }

      return monitorWriter.ToString();
    }

    /// <summary>
    /// Compare the current counter to another for equality.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(PeriodicResetCounter other)
    {
      lock (_lock)
      {
        // Only the base data, the count, the timestamp and the limit are compared; the flag and
        // the reset period are ignored. Only this instance's lock is taken.
        bool isEqual = (base.Equals(other) && _currentPeriodCount.Equals(other._currentPeriodCount) && _lastResetTimestampUtc.Equals(other._lastResetTimestampUtc) && _perPeriodLimit.Equals(other._perPeriodLimit));
        return isEqual;
      }
    }

    /// <summary>
    /// Apply randomization of values to this instance.
    /// </summary>
    /// <param name="parameters">List of parameters to use for randomization of values.</param>
    public void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
    {
      lock (_lock)
      {
        Version = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        // The count and the limit are drawn independently, so a randomized counter can start with
        // its count already at or above its limit. The flag is not recomputed here.
        _currentPeriodCount = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizeCurrentPeriodCount);
        _lastResetTimestampUtc = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDateTime(parameters, RandomizeLastResetTimestampUtc);
        _perPeriodLimit = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomInt(parameters, RandomizePerPeriodLimit);
      }
    }

    #endregion Public Methods
  }
}
