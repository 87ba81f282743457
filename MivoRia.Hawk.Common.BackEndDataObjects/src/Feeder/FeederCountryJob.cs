using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /**
   * Synthetic Feeder for Country.
   * 
   * @ingroup Feeder
   */
  public class FeederCountryJob : DictionaryFeederJob<Int16, FeederCountry>
  {
    #region Constants

    public const String ClassName = "FeederCountryJob";

    /** File name for this Feeder */
    private const String FeederFileName = "feeder_country.dat.gz";

    #endregion

    #region Variables

    /** lock object for the singleton initialization */
    private static Object _lockObject = new Object();

    /** singleton object instance */
    private static FeederCountryJob _instance;

    /** flag specifying if new data to write has been determined */
    private Boolean _hasNewDataToWrite;

    /** Feeder machine job for errors */
    private FeederMachineJob _feederMachineJob;

    /** Dictionary of FeederCountry indexed by the Key (abbreviation) */
    private Dictionary<String, FeederCountry> _dictionaryCountriesByKey;

    #endregion

    #region Properties

    public static FeederCountryJob Instance => _instance;

    public override string MonitorName => "country";

    public override string MonitorDescription =>
      String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
                                                 + " via the parameter 'id', provided that the process is not a feeder process.\n"
                                                 + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter "
                                                 + "'name', provided the class type possesses an 'IName' interface.\n"
                                                 + "Use the format parameter 'fmt' to return the "
                                                 + "matched results in another format besides HTML, such as: "
                                                 + "json, csv, binary, binarygzip",
                    "Country");

    #endregion

    /**
     * Initializes a new instance of the <see cref="FeederCountryJob"/> class.
     * @param useConnection flag indicating whether or not to use the database connection
     * @param useConnectionWithDictionary flag indicating whether or not to use the database connection with a dictionary and index
     */
    protected FeederCountryJob(Boolean useConnection, Boolean useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = true;
      // Countries are reloaded once every 24 hours.
      RunFrequencySec = Common.Constants.SECONDS_24_HOURS;

    }

    /**
     * Initialize the singleton.
     * @param useConnection flag indicating whether or not to use the database connection
     * @returns the FeederCountryJob singleton
     */
    public static FeederCountryJob Init(Boolean useConnection)
    {
      return Init(useConnection, false);
    }

    /**
     * Initialize the singleton.
     * @param useConnection flag indicating whether or not to use the database connection
     * @param useConnectionWithDictionary flag indicating whether or not to use the database connection with a dictionary and index
     * @returns the FeederCountryJob singleton
     */
    public static FeederCountryJob Init(Boolean useConnection, Boolean useConnectionWithDictionary)
    {
      lock (_lockObject)
      {
        if (_instance == null)
        {
          // A second Init throws SingletonAlreadyInitializedException instead of returning the
          // instance.
          _instance = new FeederCountryJob(useConnection, useConnectionWithDictionary);
          MonitorQuerySingleton.Instance.Add(_instance);
        }
        else
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
      }

      return _instance;
    }

    /**
     * Sets the dictionary during unit testing (may be unset via calling ClearDictionary).
     * @param dictionary the dictionary
     */
    public override void SetDictionaryForUnitTest(Dictionary<Int16, FeederCountry> dictionary)
    {
      base.SetDictionaryForUnitTest(dictionary);
      // Keeps the key map in step with an injected dictionary, since Find reads only the key map.
      UpdateCountriesByKeyDictionary();
    }

    /// <summary>
    /// Wraps up the initialization.
    /// </summary>
    protected override void Initialize()
    {
      _feederMachineJob = FeederMachineJob.Instance;
      base.Initialize();
    }

    /// <summary>
    /// Factory method to create an IBinaryReaderWriter containing header data.
    /// </summary>
    /// <returns>
    /// an IBinaryReaderWriter containing header data.
    /// </returns>
    protected override IBinaryReaderWriter CreateHeader()
    {
      return new BaseFileHeader(4);
    }

    /// <summary>
    /// Work method used to write the data and headers or footers.
    /// </summary>
    /// <returns>
    /// true if successful, false otherwise.
    /// </returns>
    protected override bool DoWorkWriting()
    {
      if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
      {
        return false;
      }

      // Set to false before writing,
      // set to true during writing if new data is found, 
      _hasNewDataToWrite = false;

      var result = base.DoWorkWriting();

      if (result)
      {
        // Send to Servers...
        _feederMachineJob?.SendFileToServers(DirectoryOutputFileName,
                                             FileName,
                                             FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                             FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                             FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
      }

      // If new data was written, then update the dictionary...
      if (result && _hasNewDataToWrite && UseConnectionWithDictionary)
      {
        UpdateCountriesByKeyDictionary();
      }

      return result;
    }

    /// <summary>
    /// Reads from the Query and writes data.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantAssignment")]
    protected override void DoWorkWritingQuery()
    {
      var loggerTimer = new LoggerTimer(Log);
      FeederCountry item;
      IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

      var query = context.Country;
      // Rows are read only on a full-feed run, or when a dictionary-backed process starts with an
      // empty dictionary.
      if ((IsTimeToDoFullFeed()) || (UseConnectionWithDictionary && (0 == CountDictionary)))
      {
        var dataIterator = query.Select(c => c);

        foreach (var dataItem in dataIterator)
        {
          item = new FeederCountry(dataItem);
          Add(item);
        }
        //END FOREACH

        // stats...
        loggerTimer.Counter = CountList;

        // Set flag if new data was found...
        _hasNewDataToWrite = true;
      }
      //END IF

      loggerTimer.Stop();
    }

    /// <summary>
    /// Reads the file and rebuilds the lookup dictionary.
    /// </summary>
    /// <returns>
    /// true on success, false if a file error occurs.
    /// </returns>
    protected override bool DoWorkReading()
    {
      var fileWasRead = base.DoWorkReading();
      // The key map is rebuilt only after a successful read; on failure the previous map stays.
      if (fileWasRead)
      {
        UpdateCountriesByKeyDictionary();
      }

      return fileWasRead;
    }

    /// <summary>
    /// implements parameter search
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    protected override Object GetMonitorItem(Int64 id)
    {
      // The monitor id is cast to Int16, so values beyond its range wrap.
      return this[(Int16)id];
    }

    #region Public Functions

    /// <summary>
    /// Find and return the FeederCountry that maps to the key, if available.
    /// </summary>
    /// <param name="countryCode">Country Code; e.g., US (remark: in old to new database the names, codes and iso-codes are very confused!; always check for discrepancies, or double-check afterwards with post-query to country!)</param>
    /// <returns>the FeederCountry on success, null otherwise</returns>
    public FeederCountry Find(String countryCode)
    {
      FeederCountry result = null;

      // Null or empty codes return null without taking the lock.
      if (!String.IsNullOrEmpty(countryCode))
      {
        lock (_lockDictionary)
        {
          if (_dictionaryCountriesByKey != null)
          {
            _dictionaryCountriesByKey.TryGetValue(countryCode.ToUpperInvariant(),
                                                  out result);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Updates the dictionary by key.
    /// </summary>
    public void UpdateCountriesByKeyDictionary()
    {
      var loggerTimer = new LoggerTimer(Log);

      Dictionary<Int16, FeederCountry> dictionary;
      // Only the reference is taken under the lock; the key map is built unlocked from this
      // snapshot and then swapped in under the lock below.
      lock (_lockDictionary)
      {
        dictionary = _dictionary;
      }

      var count = dictionary?.Count ?? 0;

      // Create new dictionary...
      var dictionaryByKey = new Dictionary<String, FeederCountry>(Math.Max(17,
                                                                   1 + (2 * count)));

      if (0 < count)
      {
        FeederCountry feederCountry;
        foreach (var entry in dictionary)
        {
          feederCountry = entry.Value;
          dictionaryByKey[feederCountry.Abbreviation.ToUpperInvariant()] = feederCountry;
        }

        loggerTimer.Counter = count;
      }

      // Assignment here is for thread-safe reads...
      lock (_lockDictionary)
      {
        _dictionaryCountriesByKey = dictionaryByKey;
      }

      loggerTimer.Stop();
    }

    #endregion
  }
}
