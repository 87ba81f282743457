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
   * Synthetic Feeder for Country-State.
   *
   * GENERIC INTERFACE OVERRIDES:
   * - GetMonitorContentKeyValueRecords: Used to output an extra #START_TABLE of key-values, appending it before the 
   *                                     default output for the #NUM_TABLE_RECORDS detail records (table #2)  
   *                                     We use this space to output the counts of the lookup dictionaries.
   * 
   * @ingroup Feeder
   */
  public class FeederCountryStateJob : DictionaryFeederJob<int, FeederCountryState>
  {
    #region Constants

    public const String ClassName = "FeederCountryStateJob";

    /** Job Type Name for this Feeder */
    private const String FeederJobType = "CountryState";

    /** File name for this Feeder */
    private const String FeederFileName = "feeder_country_state.dat.gz";

    /** Dictionary Capacity Minimum */
    private const Int32 DictionaryCapacityMin = 17;

    /** Dictionary Capacity Minimum for Old-to-New-IDs*/
    private const Int32 DictionaryCapacityMinOldToNew = 301;

    /** Query Parameter: Country-ID */
    private const String MonitorParameterCountryId = "c";

    /** Country-ID for Canada **/
    private const Int16 CountryIdCanada = 38;

    /** Country-ID for USA **/
    private const Int16 CountryIdUsa = 224;

    #endregion

    #region Variables

    /** lock object for the singleton initialization */
    private static Object _lockObject = new Object();

    /** singleton object instance */
    private static FeederCountryStateJob _instance;

    /** flag specifying if new data to write has been determined */
    private Boolean _hasNewDataToWrite;

    /** Feeder machine job for errors */
    private FeederMachineJob _feederMachineJob;

    /** Dictionary of Old-to-New-ID indexed by the Ids */
    private Dictionary<Int32, Int32> _dictionaryOldToNewId;

    /** Dictionary of FeederCountryState indexed by the Key (CountryId, StateCode) */
    private Dictionary<String, FeederCountryState> _dictionaryCountryStatesByKey;

    /** Dictionary of FeederCountryState indexed by the Key (CountryId, StateIsoCode) */
    private Dictionary<String, FeederCountryState> _dictionaryCountryStatesByIsoCode;

    /** Dictionary of FeederCountryState indexed by the Key (CountryId, StateName) */
    private Dictionary<String, FeederCountryState> _dictionaryCountryStatesByStateName;

    #endregion

    #region Properties

    public static FeederCountryStateJob Instance => _instance;

    public override string MonitorDescription =>
      String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
                                                 + " via the parameter 'id', provided that the process is not a feeder process.\n"
                                                 + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter "
                                                 + "'name', provided the class type possesses an 'IName' interface.\n"
                                                 + "Use the format parameter 'fmt' to return the "
                                                 + "matched results in another format besides HTML, such as: "
                                                 + "json, csv, binary, binarygzip\n"
                                                 + "Furthermore, you can also search by country via the 'c' parameter.",
                    FeederJobType);

    public override string MonitorName => "country-state";

    #endregion

    /**
     * Initializes a new instance of the <see cref="FeederCountryStateJob"/> class.
     * @param useConnection flag indicating whether or not to use the database connection
     * @param useConnectionWithDictionary flag indicating whether or not to use the database connection with a dictionary and index
     */
    protected FeederCountryStateJob(Boolean useConnection, Boolean useConnectionWithDictionary)
      : base(useConnection, useConnectionWithDictionary, FeederFileName)
    {
      IsCompressed = true;
      // 28800 seconds is a run every 8 hours.
      RunFrequencySec = 28800;
    }

    /**
     * Initialize the singleton.
     * @param useConnection flag indicating whether or not to use the database connection
     * @returns the FeederCountryStateJob singleton
     */
    public static FeederCountryStateJob Init(Boolean useConnection)
    {
      return Init(useConnection, false);
    }

    /**
     * Initialize the singleton.
     * @param useConnection flag indicating whether or not to use the database connection
     * @param useConnectionWithDictionary flag indicating whether or not to use the database connection with a dictionary and index
     * @returns the FeederCountryStateJob singleton
     */
    public static FeederCountryStateJob Init(Boolean useConnection, Boolean useConnectionWithDictionary)
    {
      lock (_lockObject)
      {
        if (_instance == null)
        {
          // Init may run only once per process; a second call throws rather than returning the
          // existing instance.
          _instance = new FeederCountryStateJob(useConnection, useConnectionWithDictionary);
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
     * Gets the lookup key.
     * @param countryId the country id
     * @param stateCode the state code
     * @returns the lookup key, or null if the key is invalid
     */
    public static String GetLookupKey(Int16 countryId, String stateCode)
    {
      String lookupKey = null;
      // Country ids of zero or below, or a null code, give null, and callers treat null as "not
      // found". The code is upper-cased, so lookups ignore case, e.g. (224, "ca") gives "224,CA".
      // An empty code is still accepted and gives "224,".
      if ((0 < countryId) && (stateCode != null))
      {
        lookupKey = String.Format("{0},{1}", countryId, stateCode.ToUpperInvariant());
      }

      return lookupKey;
    }

    /// <summary>
    /// Falls back to the given id when the singleton has not been initialised or no remap exists.
    /// </summary>
    public static Int32 AdaptId(Int32 id)
    {
      return (_instance?.FindIdToUse(id)) ?? id;
    }

    private static string GetLookupKey(FeederCountryState countryState)
    {
      short countryId = countryState.CountryId;
      string key;
      // Canada and the USA are keyed by Abbreviation; every other country is keyed by
      // FipsRegionCode. A null code gives a null key, and that entry is left out of the code map.
      if ((countryId == CountryIdCanada) || (countryId == CountryIdUsa))
      {
        key = GetLookupKey(countryId, countryState.Abbreviation);
      }
      else
      {
        key = GetLookupKey(countryId, countryState.FipsRegionCode);
      }

      return key;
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

      // If new data was written, then update the dictionaries...
      if (result && _hasNewDataToWrite && UseConnectionWithDictionary)
      {
        UpdateCountryStatesByKeyDictionary();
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
      FeederCountryState item;
      IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

      var query = context.CountryState;
      // Rows are read only on a full-feed run, or when a dictionary-backed process still has an
      // empty dictionary. Otherwise nothing is added and the rebuild in DoWorkWriting is skipped.
      if ((IsTimeToDoFullFeed()) || (UseConnectionWithDictionary && (0 == CountDictionary)))
      {
        var dataIterator = query.Select(c => c);

        foreach (var dataItem in dataIterator)
        {
          item = new FeederCountryState(dataItem);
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
    /// Reads the file and rebuilds the lookup dictionaries.
    /// </summary>
    /// <returns>
    /// true on success, false if a file error occurs.
    /// </returns>
    protected override bool DoWorkReading()
    {
      // Readers rebuild the lookup maps only after the file loaded; a failed read keeps the
      // previous maps.
      var fileWasRead = base.DoWorkReading();
      if (fileWasRead)
      {
        UpdateCountryStatesByKeyDictionary();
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
      // The monitor id is cast to Int32, so values outside that range wrap and are not rejected.
      return this[(Int32)id];
    }

    protected override string CreateAdditionalTableRecordsForSearchOnClick()
    {
      return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterCountryId,
                                                                "Country-ID",
                                                                MonitorParameter.DataType.Integer);
    }

    /// <summary>
    /// Gets additional monitor records that specify the counts of the lookup dictionaries.
    /// </summary>
    /// <param name="format">format specifying the style of the records</param>
    /// <returns>
    /// the concatenated key-value pair monitor records
    /// </returns>
    /// <remarks>
    /// These records will appear in the middle of the Monitor page, sandwiched between the "Info" section 
    /// and the "Stats" section.
    /// </remarks>
    protected override String GetMonitorContentKeyValueRecords(MonitorFormat format)
    {
      HtmlWriter content;

      lock (_lockDictionary)
      {
        content = new HtmlWriter(256);
        content.TableKeyValueRecord("Count-Dictionary (by Country &amp; ISO-Code)", (_dictionaryCountryStatesByIsoCode?.Count ?? 0).ToString("n0"));
        content.TableKeyValueRecord("Count-Dictionary (by Country &amp; State-Code)", (_dictionaryCountryStatesByKey?.Count ?? 0).ToString("n0"));
        content.TableKeyValueRecord("Count-Dictionary (by Country &amp; State-Name)", (_dictionaryCountryStatesByStateName?.Count ?? 0).ToString("n0"));
        content.TableKeyValueRecord("Count-Dictionary (by Old to New-ID)", (_dictionaryOldToNewId?.Count ?? 0).ToString("n0"));
      }

      return content.ToString();
    }

    protected override void GetCustomMonitorResults(IDictionary<String, String> parameters,
                                                    ref List<FeederCountryState> listItems,
                                                    ref String extraTitleInfo)
    {
      Int16 idLocationType;

      // Query parameter...
      var stringCountryId = parameters.TryGetValue(MonitorParameterCountryId, out var value) ? value : null;

      idLocationType = 0;
      Int16.TryParse(stringCountryId,
                     out idLocationType);
      // A missing or unparsable "c" leaves the id 0, and then the results are not filtered.
      if (0 < idLocationType)
      {
        // Refine the extra title information...
        extraTitleInfo = String.Format(CultureInfo.InvariantCulture,
                                       "{0}{1}country={2}",
                                       extraTitleInfo,
                                       String.IsNullOrEmpty(extraTitleInfo) ? ":" : "|",
                                       idLocationType);

        // Define the results list, if necessary...
        if (listItems == null)
        {
          listItems = new List<FeederCountryState>();
        }

        FeederCountryState item;

        // Add matching entries, or remove non-matching entries...
        var count = listItems.Count;
        // With no earlier matches, every state of the country is collected; otherwise the earlier
        // matches are narrowed to that country.
        if (0 == count)
        {
          lock (_lockDictionary)
          {
            foreach (var entry in _dictionary)
            {
              item = entry.Value;
              if (idLocationType == item.CountryId)
              {
                listItems.Add(item);
              }
            }
          }
        }
        else
        {
          for (var i = 0; i < count; i++)
          {
            item = listItems[i];
            if (idLocationType != item.CountryId)
            {
              // The index and the count are stepped back together so the element that shifts into
              // slot i is still checked.
              listItems.RemoveAt(i--);
              count--;
            }
          }
        }
      }
    }

    #region public functions

    /**
     * Find and return the FeederCountryState that maps to the key, if available.
     * @param countryId Country ID
     * @param stateCode Ip-Code 2-Digit or 3-Digit alphanumeric Country-State; e.g., USC, USNC (in old to new database!: US-CA-USC...; always check for discrepancies, or double-check afterwards with post-query to country_state!)
     * @returns the FeederCountryState on success, null otherwise
     */
    public FeederCountryState Find(Int16 countryId, String stateCode)
    {
      FeederCountryState result = null;

      var key = GetLookupKey(countryId, stateCode);
      if (key != null)
      {
        lock (_lockDictionary)
        {
          _dictionaryCountryStatesByKey?.TryGetValue(key, out result);
        }
      }

      return result;
    }

    /**
     * Find and return the FeederCountryState that maps to the key, if available.
     * @param countryId Country ID
     * @param stateIsoCode Country-State's IsoCode; e.g., USC in USC_CA (in old to new database!: CA, always check for discrepancies, or double-check afterwards with post-query to country_state!)
     * @returns the FeederCountryState on success, null otherwise
     */
    public FeederCountryState FindByIsoCode(Int16 countryId, String stateIsoCode)
    {
      FeederCountryState result = null;

      var key = GetLookupKey(countryId, stateIsoCode);
      if (key != null)
      {
        lock (_lockDictionary)
        {
          _dictionaryCountryStatesByIsoCode?.TryGetValue(key, out result);
        }
      }

      return result;
    }

    /**
     * Find and return the FeederCountryState that maps to the key, if available.
     * @param countryId Country ID
     * @param stateName Country-State's full name; e.g., California (remark: in old to new database the names, codes and iso-codes are very confused!; always check for discrepancies, or double-check afterwards with post-query to country_state!)
     * @returns the FeederCountryState on success, null otherwise
     */
    public FeederCountryState FindByStateName(Int16 countryId, String stateName)
    {
      FeederCountryState result = null;

      var key = GetLookupKey(countryId, stateName);
      if (key != null)
      {
        lock (_lockDictionary)
        {
          _dictionaryCountryStatesByStateName?.TryGetValue(key, out result);
        }
      }

      return result;
    }

    /**
     * Find the (new) Id for a (given) Country-State.
     * @param countryStateId Country State ID
     * @returns the Id to use
     */
    public Int32 FindIdToUse(Int32 countryStateId)
    {
      var idToUse = countryStateId;
      var newId = 0;

      // Ids of zero or below are returned as they are, without a lookup.
      if (0 < idToUse)
      {
        lock (_lockDictionary)
        {
          if (_dictionaryOldToNewId?.TryGetValue(countryStateId, out newId) == true)
          {
            idToUse = newId;
          }
        }
      }

      return idToUse;
    }

    /// <summary>
    /// Returns 0 when the dictionary is null or empty.
    /// </summary>
    public Int32 FindMaxCountryStateId()
    {
      var maxCountryStateId = 0;
      lock (_lockDictionary)
      {
        if ((_dictionary != null) && (0 < _dictionary.Count))
        {
          Int32 currentKey;
          foreach (KeyValuePair<Int32, FeederCountryState> entry in _dictionary)
          {
            currentKey = entry.Key;
            if (maxCountryStateId < currentKey)
            {
              maxCountryStateId = currentKey;
            }
          }
        }
      }

      return maxCountryStateId;
    }

    /// <summary>
    /// Updates the dictionary by key.
    /// </summary>
    public void UpdateCountryStatesByKeyDictionary()
    {
      var loggerTimer = new LoggerTimer(Log);

      Dictionary<Int32, FeederCountryState> dictionary;
      int countDictionary, countDictionaryOldToNewId;

      // Only the reference and counts are taken under the lock; the rebuild below runs unlocked
      // against that snapshot, so readers are not blocked while the maps are built.
      lock (_lockDictionary)
      {
        dictionary = _dictionary;
        countDictionary = dictionary?.Count ?? 0;
        countDictionaryOldToNewId = _dictionaryOldToNewId?.Count ?? 0;
      }
      var countDictionaryKeyInactive = 0;
      var countDictionaryIsoCodeInactive = 0;

      // Create new dictionaries (must be done outside of the main Locks)...
      var dictionaryOldToNewId = new Dictionary<Int32, Int32>(Math.Max(DictionaryCapacityMinOldToNew,
                                                                       1 + (2 * countDictionaryOldToNewId)));
      var dictionaryByKey = new Dictionary<String, FeederCountryState>(Math.Max(DictionaryCapacityMin,
                                                                                1 + (2 * countDictionary)));
      var dictionaryByIsoCode = new Dictionary<String, FeederCountryState>(Math.Max(DictionaryCapacityMin,
                                                                                    1 + (2 * countDictionary)));
      var dictionaryByStateName = new Dictionary<String, FeederCountryState>(Math.Max(DictionaryCapacityMin,
                                                                                        1 + (2 * countDictionary)));

      string keyByKey = null, keyByIsoCode = null, keyByName = null;
      
      Int16 countryId;

      var listInactiveItems = new List<FeederCountryState>();

      // Load up the dictionaries...
      if (0 < countDictionary)
      {
        // Pass 1 - Add just active entries, and collect inactive items...
        foreach (var entry in dictionary)
        {
          var countryState = entry.Value;
          if (countryState.IsActive)
          {
            countryId = countryState.CountryId;

            keyByKey = GetLookupKey(countryState);
            if (keyByKey != null)
            {
              dictionaryByKey[keyByKey] = countryState;
            }

            keyByIsoCode = GetLookupKey(countryId,
                                        countryState.IsoRegionCode);
            if (keyByIsoCode != null)
            {
              dictionaryByIsoCode[keyByIsoCode] = countryState;
            }

            keyByName = GetLookupKey(countryId,
                                     countryState.Name);
            if (keyByName != null)
            {
              dictionaryByStateName[keyByName] = countryState;
            }
          }
          else
          {
            listInactiveItems.Add(countryState);
          }
        }

        // Pass 2 - Add just the inactive entries overriding as needed (sortedByLastSaved)...
        if (0 < listInactiveItems.Count)
        {
          // The sort order comes from FeederCountryState's comparison; per the pass comment it is
          // by last saved, so the first inactive entry to claim a free key wins.
          listInactiveItems.Sort();

          FeederCountryState active;
          foreach (var current in listInactiveItems)
          {
            countryId = current.CountryId;

            // => Name...
            keyByName = GetLookupKey(countryId,
                                     current.Name);
            if (keyByName != null)
            {
              if (dictionaryByStateName.TryGetValue(keyByName,
                                                    out active))
              {
                // Every entry in the name map is active after pass 1 unless an earlier inactive
                // entry took the key, so this check keeps one inactive id from being remapped to
                // another inactive id.
                if (active.IsActive)
                {
                  // An inactive state whose name matches an active one in the same country is
                  // redirected, e.g. old id 500 named "Ontario" maps to active id 38 with that
                  // name; FindIdToUse and AdaptId then return the active id.
                  dictionaryOldToNewId[current.Id] = active.Id;
                }
              }
              else
              {
                dictionaryByStateName[keyByName] = current;
              }
            }

            // => Code...
            keyByKey = GetLookupKey(current);
            if (keyByKey != null)
            {
              // Inactive entries only fill code keys no active entry holds; they never replace an
              // active entry.
              if (!dictionaryByKey.ContainsKey(keyByKey))
              {
                dictionaryByKey[keyByKey] = current;
                countDictionaryKeyInactive++;
              }
            }

            // => IsoCode...
            keyByIsoCode = GetLookupKey(countryId,
                                        current.IsoRegionCode);
            if (keyByIsoCode != null)
            {
              if (!dictionaryByIsoCode.ContainsKey(keyByIsoCode))
              {
                dictionaryByIsoCode[keyByIsoCode] = current;
                countDictionaryIsoCodeInactive++;
              }
            }
          }
        }

        loggerTimer.Counter = countDictionary;
        loggerTimer.Suffix = ((0 < dictionaryOldToNewId.Count) ? String.Format($"inactive_ids={dictionaryOldToNewId.Count}") : String.Empty)
                             + ((0 < countDictionaryKeyInactive) ? String.Format($"inactive_keys={countDictionaryKeyInactive}") : String.Empty)
                             + ((0 < countDictionaryIsoCodeInactive) ? String.Format($"inactive_iso_codes={countDictionaryIsoCodeInactive}") : String.Empty);

      }

      // Assignment here is for thread-safe reads...
      lock (_lockDictionary)
      {
        _dictionaryCountryStatesByKey = dictionaryByKey;
        _dictionaryCountryStatesByIsoCode = dictionaryByIsoCode;
        _dictionaryCountryStatesByStateName = dictionaryByStateName;
        _dictionaryOldToNewId = dictionaryOldToNewId;
      }

      loggerTimer.Stop();
    }

    #endregion
  }
}
