/*
 * Loads restricted-IP entries from a gzip feeder file, in binary or text form, and keeps them in
 * memory alongside a dictionary of the machine entries. DoWorkReading builds a new list and
 * dictionary and swaps both references inside one lock. IsMatch, IsMachineMatch, ListData and
 * Count all read under that same lock. DoWorkWriting saves the current list back in the chosen
 * format, and GetMonitorResults renders it as an HTML monitor page. A singleton subclass reads a
 * separate file and, after each load, passes the entries that have an address to the WCF and web
 * monitor services.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Server.WebMonitor;

namespace MivoRia.Common.Server.Restricted
{
  /// <summary>Restricted IPv4 and IPv6 addresses feeder.
  /// Address specifications are gathered from the <code>feeder_restricted_ip.dat.gz</code> file when started.
  /// </summary>
  public class RestrictedIPFeederJob : FeederJob, IMonitorQuery
  {
    #region constructors

    /// <summary>
    /// Uses the binary file name in the default directory.
    /// </summary>
    public RestrictedIPFeederJob(bool useConnection)
      : this(useConnection, true, null)
    {
    }

    public RestrictedIPFeederJob(bool useConnection, bool isBinary)
      : this(useConnection, isBinary, FeederFileNameBinary, null)
    {
    }

    public RestrictedIPFeederJob(bool useConnection, bool isBinary, string dirName)
      : this(useConnection, isBinary, FeederFileNameBinary, dirName)
    {
    }

    /// <summary>
    /// Text mode replaces the file name with the text file name, even if another fileName was
    /// given; every instance treats its file as compressed.
    /// </summary>
    public RestrictedIPFeederJob(bool useConnection, bool isBinary, string fileName, string dirName)
      : base(useConnection, fileName, dirName)
    {
      _isBinary = isBinary;
      if(!_isBinary)
        FileName= FeederFileNameText;

      IsCompressed = true;
    } // RestrictedIPFeederJob

    #endregion constructors

    #region properties

    /// <summary>
    /// Returns the current list object, not a copy; the lock only guards reading the reference, and
    /// a reload replaces the reference rather than changing the old list.
    /// </summary>
    public IList<RestrictedIPData> ListData
    {
      get
      {
        lock(_lockObject)
          return _listData;
      } // get
    } // ListData

    public override int Count
    {
      get
      {
        lock(_lockObject)
          return _listData.Count;
      } // get
    } // Count

    #endregion properties

    public virtual string MonitorName => "restricted-ip";
    public virtual string MonitorDescription => "Displays the restricted-IP addresses, whereby only users coming from those addresses can view monitoring information.";

    #region methods

    #region query

    /// <summary>
    /// Shows a one-cell count table, the entries themselves when there are any, a rule and the
    /// cached feeder metrics, then closes the HTML document; the format is always Html.
    /// </summary>
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      HtmlWriter         writer        = new();
      MonitorFormat      format        = MonitorFormat.Html;
      IList<RestrictedIPData> listMonitor   = ListData;

      writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
      writer.Table().Tr()
            .Th("Count")
            .TrEnd()
            .Tr()
            .Td(listMonitor.Count)
            .TrEnd()
            .TableEnd();

      if(0 < listMonitor.Count)
        writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listData, -1));
      writer.Hr();

      GetCachedMetricMonitorContent(format, writer, _cachedMetrics.ListData, "feeder-metrics");

      writer.BodyEndHtmlEnd();

      return writer.ToString();
    } // GetMonitorResults

    #endregion query

    #region feeder

    protected override IBinaryReaderWriter CreateHeader()
    {
      return null;
    } // CreateHeader

    /// <summary>
    /// Reads into a new list sized to the previous count but at least 100, so lookups keep using
    /// the old data until the swap at the end.
    /// </summary>
    protected override bool DoWorkReading()
    {
      string              pathFile   = DirectoryWorkingFileName;
      List<RestrictedIPData> listRestricted = new(Math.Max(_listData.Count, 100));

      Dictionary<string, RestrictedIPData> dictionary = null;
      int                         loop;
      
      if(_isBinary)
      {
        BaseFileHeader header = new();
        BinaryFile.Deserialize(pathFile, header, listRestricted, true, Log, FeederJob.SleepMSecWhenAnotherProcessControlsFile);
      } // if
      else
        TextFile.Deserialize(pathFile, listRestricted, true, Log, FeederJob.SleepMSecWhenAnotherProcessControlsFile);
      
      // create a dictionary for all machines
      loop = listRestricted.Count;
      // Two passes over the list: the first counts machine entries so the dictionary can be sized,
      // the second fills it.
      if(0 < loop)
      {
        RestrictedIPData current;
        int                                 count           = 0;
        int                                 loopSub;

        for(loopSub= 0; loopSub< loop; loopSub++)
        {
          current = listRestricted[loopSub];
          if(current.IsMachine)
            count++;
        } // for

        // persist to memory
        if(0 < count)
        {
          // Capacity is 1 plus 1.5 per machine entry, e.g. 4 machines give 7.0, cast to 7. Entries
          // with the same key overwrite earlier ones, so the last one read wins.
          double size = 1.0 + (1.5 * count);
          dictionary = new((int) size);
          for(loopSub= 0; loopSub< loop; loopSub++)
          {
            current = listRestricted[loopSub];
            if(current.IsMachine)
              dictionary[current.MachineNameMACAddressKey] = current;
          } // for
        } // if
      } // if

      // List and dictionary are replaced together under the lock, so a lookup never pairs a new
      // list with an old dictionary. With no machine entries the dictionary becomes null, and
      // IsMachineMatch then finds nothing.
      lock(_lockObject)
      {
        _listData          = listRestricted;
        _dictionaryMachines = dictionary;
      }

      return true;
    } // DoWorkReading

    /// <summary>
    /// Writes the list returned by ListData; in binary mode the header is flagged as IP data and
    /// carries the entry count.
    /// </summary>
    protected override bool DoWorkWriting()
    {
      string pathFile = DirectoryOutputFileName;
      IList<RestrictedIPData> listRestricted = ListData;

      if(_isBinary)
      {
        BaseFileHeader header = new(BaseFileHeader.VariableFlag.IsIPData);
        header.Count = listRestricted.Count;
        BinaryFile.Serialize(pathFile, header, listRestricted, true, Log);
      } // if
      else
        TextFile.Serialize(pathFile, listRestricted, true, Log);
      return true;
    } // DoWorkWriting

    #endregion feeder

    #region is-restricted

    public bool IsMatch(string domainOrIPAddress) => IsMatch(domainOrIPAddress, out RestrictedIPData _);

    /// <summary>
    /// Delegates to RestrictedIPUtility with onlyAllowRestricted set to true, so the result is true
    /// only for a localhost form or a matching entry.
    /// </summary>
    public bool IsMatch(string domainOrIPAddress, out RestrictedIPData data)
    {
      bool result;
      lock(_lockObject)
        result = RestrictedIPUtility.IsMatchDomainOrIPAddress(domainOrIPAddress, _listData, true, out data);
      return result;
    } // IsMatch

    // searches through all machines with this name for a MAC address match, or if none, matches name alone
    public bool IsMachineMatch(string headerIdentifierMachineName, string headerIdentifierMACAddress, DateTime utcNow, out RestrictedIPData machine, out string machineName, out string macAddress)
      => IsMachineMatch(headerIdentifierMachineName, headerIdentifierMACAddress, utcNow, out machine, out machineName, out macAddress, out HttpHeaderUtility.InvalidMachineReason _);

    /// <summary>
    /// Validates the machine-name header and, when a MAC address is supplied, the MAC header; if
    /// validation fails, the result is false and invalidReason holds what the validators set. On
    /// success it looks up the name-plus-MAC key first and, only when a MAC address was given and
    /// that lookup fails, the bare machine name.
    /// </summary>
    public bool IsMachineMatch(string headerIdentifierMachineName, string headerIdentifierMACAddress, DateTime utcNow, out RestrictedIPData machine, out string machineName, out string macAddress, out HttpHeaderUtility.InvalidMachineReason invalidReason)
    {
      bool result = false;
      // A null or empty MAC header skips MAC validation and leaves macAddress null for key
      // building; a failed lookup then adds MissingMACAddress to invalidReason.
      bool isMissingMACAddress = string.IsNullOrEmpty(headerIdentifierMACAddress);

      machine    = null;
      macAddress = null;
      invalidReason = 0;

      if(HttpHeaderUtility.ValidateMachineIdentifier(utcNow, headerIdentifierMachineName, out machineName, ref invalidReason, DateTimeUtility.Format.Bits32)
         && (isMissingMACAddress
             || HttpHeaderUtility.ValidateMACAddressIdentifier(utcNow, headerIdentifierMACAddress, out macAddress, out string _, ref invalidReason, DateTimeUtility.Format.Bits21)))
      {
        string key = RestrictedIPData.GetMachineNameMACAddressKey(machineName, macAddress, false);

        lock(_lockObject)
          if(null != _dictionaryMachines)
          {
            result = _dictionaryMachines.TryGetValue(key, out machine);
            if(!result && !string.IsNullOrEmpty(macAddress)) // if didn't find a match with MAC address, try matching just by machine name
              result = _dictionaryMachines.TryGetValue(machineName, out machine);
            if(!result && isMissingMACAddress)
              invalidReason |= HttpHeaderUtility.InvalidMachineReason.MissingMACAddress;
          }
      }
      return result;
    } // IsMachineMatch

    #endregion is-restricted

    /// <summary>
    /// Changes the in-memory list only when the job uses a connection, otherwise does nothing; the
    /// machine dictionary is not rebuilt here.
    /// </summary>
    public void Add(RestrictedIPData data)
    {
      if(UseConnection)
      {
      _listData.Add(data);
      }
    } // Add

    /// <summary>
    /// Same UseConnection condition as Add.
    /// </summary>
    public void Clear()
    {
      if(UseConnection)
      {
      _listData.Clear();
      }
    } // Clear
    #endregion methods

    #region fields

    private const string FeederFileNameBinary = "feeder_restricted_ip.dat.gz";
    private const string FeederFileNameText   = "feeder_restricted_ip.txt.gz";

    /// <summary>
    /// Chooses between BinaryFile and TextFile for both reading and writing.
    /// </summary>
    private bool                      _isBinary          = true;
    /// <summary>
    /// Starts empty so Count and lookups work before the first read; DoWorkReading replaces it as a
    /// whole.
    /// </summary>
    private List<RestrictedIPData>    _listData         = new();
    
    // needed for properly enforcing multi-threaded concurrency control.
    private object _lockObject = new();

    // dictionary of restricted IP addresses which contains system's MachineName for quick lookup
    // this is a cosnolidated/de-normalized copy of the data in _listData
    private Dictionary<string, RestrictedIPData> _dictionaryMachines;
    #endregion fields
  } // RestrictedIPFeederJob

  /// <summary>Restricted IPv4 and IPv6 addresses feeder, but appended with the '-internal-monitoring' string for
  /// <see cref=" MivoRia.Common.Core.Monitor.MonitorQuerySingleton"/>, using a different file.</summary>
  public class RestrictedIPFeederJobReadOnly : RestrictedIPFeederJob
  {
    #region constants

    public const string ClassName = "RestrictedIPFeederJobReadOnly";
    
    /// <summary>
    /// These hide the base class's private names; the constructor passes the binary one explicitly,
    /// so this job reads its own file.
    /// </summary>
    protected const string FeederFileNameBinary = "feeder_restricted_ip_internal_monitoring.dat.gz";
    protected const string FeederFileNameText   = "feeder_restricted_ip_internal_monitoring.txt.gz";
    #endregion constants

    #region constructors

    /// <summary>
    /// Called only from Init, with useConnection false.
    /// </summary>
    protected RestrictedIPFeederJobReadOnly(bool useConnection)
      : base(useConnection, true, FeederFileNameBinary, null)
    {
    } // RestrictedIPFeederJobReadOnly

    #endregion constructors

    #region properties

    /// <summary>
    /// Null until Init has run.
    /// </summary>
    public static RestrictedIPFeederJobReadOnly Instance => _instance;

    /// <summary>
    /// Yields "restricted-ip-internal-monitoring", which keeps its monitor entry apart from the
    /// base job's.
    /// </summary>
    public override string MonitorName => base.MonitorName + "-internal-monitoring";
    public override string MonitorDescription => "Displays the internal-monitoring restricted-IP addresses, whereby only machines coming from those addresses can make monitoring requests upon the given server application.";
    #endregion properties
    #region methods

    /// <summary>
    /// Creates the single instance under a static lock and registers it with MonitorQuerySingleton;
    /// a second call throws SingletonAlreadyInitializedException instead of returning the existing
    /// instance.
    /// </summary>
    public static RestrictedIPFeederJobReadOnly Init()
    {
      lock(_lockRestrictedIPFeeder)
      if(null == _instance)
      {
        _instance = new(false);
        MonitorQuerySingleton.Instance.Add(_instance);
      } // if
      else
      {
        throw new SingletonAlreadyInitializedException(ClassName);
      }

      return _instance;
    } // Init

    /// <summary>
    /// After a successful base read, copies the entries whose Address is set into a new list and
    /// hands it to both monitor services; when the loaded list is empty they receive null instead.
    /// </summary>
    protected override bool DoWorkReading()
    {
      bool result = base.DoWorkReading();
      if(result)
      {
        IList<RestrictedIPData> listRestricted = ListData;
        List<RestrictedIPData>  listAddresses = null;
        int  count         = listRestricted.Count;
        if(0 < count)
        {
          RestrictedIPData restricted;

          listAddresses = new(count);
          int loop;
          for(loop= 0; loop< count; loop++)
          {
            restricted = listRestricted[loop];
            if(null != restricted.Address)
              listAddresses.Add(restricted);
          } // for
        } // if
        WcfMonitorService.SetRestrictedIPData(listAddresses);
        WebMonitorService.SetRestrictedIPData(listAddresses);
      } // if

      return result;
    } // DoWorkReading

    #endregion methods

    #region fields

    // needed for properly enforcing multi-threaded Singleton concurrency control.
    private static object                      _lockRestrictedIPFeeder = new();
    private static RestrictedIPFeederJobReadOnly _instance;
    #endregion fields
  } // RestrictedIPFeederJobReadOnly
} // MivoRia.Common.Server.Restricted
