/*
 * Holds one cached reverse lookup: an IP address, its host name and the UTC time it was recorded,
 * keyed by the address. Write and Read move an instance to and from a binary stream, and the two
 * must keep the same field order. Randomize fills the fields from the static RandomizeParameter
 * definitions. GetMonitorHeader and GetMonitorContent emit a table header and one row for HTML
 * monitoring output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Synthetic.Library
{
  public class ReverseIPAddressLookupCacheData : BaseVersionedData, IEquatable<ReverseIPAddressLookupCacheData>, IKey, IRandomize
  {
    #region constants
    //--------------------------------------------------------------------------------------------

    public const byte CurrentVersionValue = 1;

    //--------------------------------------------------------------------------------------------
    #endregion

    #region class-members
    //--------------------------------------------------------------------------------------------

    public const string RandomizeVersionKey = "ReverseIPAddressLookupCacheData.Version";
    public const string RandomizeAddressByteKey = "ReverseIPAddressLookupCacheData.AddressByte";
    public const string RandomizeHostKey = "ReverseIPAddressLookupCacheData.Host";
    public const string RandomizeUtcTimestampKey = "ReverseIPAddressLookupCacheData.UtcTimestamp";

    /// <summary>
    /// Each definition pairs one of the keys above with bounds; Randomize passes both the caller's
    /// parameters dictionary and the definition to RandomizeUtility.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1L);
    private static readonly RandomizeParameter RandomizeAddressByte = new RandomizeParameter(RandomizeAddressByteKey, byte.MinValue, byte.MaxValue);
    private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, 8, 24);
    private static readonly RandomizeParameter RandomizeUtcTimestamp = new RandomizeParameter(RandomizeUtcTimestampKey, uint.MinValue, 100);

    //--------------------------------------------------------------------------------------------
    #endregion

    #region constructors-destructors

    public ReverseIPAddressLookupCacheData() 
    {
    }

    /// <summary>
    /// Stamps the entry with the current UTC time, which the cache job's DoWork later compares
    /// against its expiry cutoff.
    /// </summary>
    public ReverseIPAddressLookupCacheData(IPAddress address, string host)
      : this(address, host, DateTime.UtcNow)
    {
    }

    /// <summary>
    /// Address and Host go through their setters, so a null address becomes IPAddress.None and the
    /// host passes through ConfigParameter.SetMember.
    /// </summary>
    public ReverseIPAddressLookupCacheData(IPAddress address, string host, DateTime utcTimestamp)
    {
      Address = address;
      Host = host;
      _utcTimestamp = utcTimestamp;
    }
    
    #endregion

    #region properties

    public IPAddress Address
    {
      get => _address;
      set
      {
        // The setter maps null to IPAddress.None, giving GetMonitorContent, Equals and Write,
        // which call methods on _address, an object to work with.
        if (value != null)
          _address = value;
        else
          _address = IPAddress.None;
      }
    }

    public string Host
    {
      get => _host;
      // SetMember is given a 255 limit, the host randomize key and the ForceTrim option.
      set => ConfigParameter.SetMember(ref _host, value, 
        255, RandomizeHostKey, ConfigParameter.SetMemberOptions.ForceTrim);
    }

    public DateTime UtcTimestamp
    {
      get => _utcTimestamp;
      set => _utcTimestamp = value;
    }

    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// The address doubles as the key, matching the IPAddress keys of the cache job's dictionary.
    /// </summary>
    public object Key => _address;

    #endregion

    #region methods-static

    /// <summary>
    /// Delegates to RandomizeUtility with this type's current version and its version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) =>
      RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    #endregion

    #region methods-interface-MonitorFormat
    //--------------------------------------------------------------------------------------------

    public override string GetMonitorHeader(MonitorFormat format)
    {
      var html = new HtmlWriter(128);
      // Opens a table and writes only the header row; rows from GetMonitorContent belong inside
      // it.
      html.Table().Tr().
        Th("IP-Address").
        Th("Host").
        Th("Timestamp (UTC)").
        TrEnd();

      return html.ToString();
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter(128);
      // A null host is rendered as &nbsp; so the cell still has content.
      html.Tr().
        Td(_address.ToString()).
        Td(_host ?? "&nbsp;").
        Td(DateTimeUtility.GetString(_utcTimestamp, DateTimeUtility.Format.UserUTC)).
        TrEnd();
      return html.ToString();
    }

    //--------------------------------------------------------------------------------------------
  #endregion

    #region methods-Equals
    //--------------------------------------------------------------------------------------------

    public bool Equals(ReverseIPAddressLookupCacheData other)
    {
      // Addresses are compared by their string form rather than by reference, so two separately
      // created equal addresses match; the timestamp must match exactly.
      var result = base.Equals(other) &&
                   string.Equals(_address.ToString(), other._address.ToString()) && 
                   string.Equals(_host, other._host) &&
                   _utcTimestamp.Equals(other._utcTimestamp);
      return result;
    }

    //--------------------------------------------------------------------------------------------
    #endregion

    #region methods-Randomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      // Four byte draws are joined into a dotted-quad string and parsed straight into _address, so
      // randomized addresses are in IPv4 form. This and the next two lines set the fields
      // directly, bypassing the Address and Host setters.
      IPAddress.TryParse(
        string.Format(CultureInfo.InvariantCulture,
          "{0}.{1}.{2}.{3}",
          RandomizeUtility.RandomByte(parameters, RandomizeAddressByte),
          RandomizeUtility.RandomByte(parameters, RandomizeAddressByte),
          RandomizeUtility.RandomByte(parameters, RandomizeAddressByte),
          RandomizeUtility.RandomByte(parameters, RandomizeAddressByte)),
        out _address);
      _host = RandomizeUtility.RandomString(parameters, RandomizeHost);
      _utcTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeUtcTimestamp);
    }

    //--------------------------------------------------------------------------------------------
    #endregion

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The address is written as its raw bytes through WriteVarBinary1, and Read rebuilds it from
      // those same bytes.
      BinaryFileUtility.WriteVarBinary1(writer, _address.GetAddressBytes());
      BinaryFileUtility.WriteVarString1(writer, _host);
      BinaryFileUtility.WriteDateTime(writer, _utcTimestamp);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    public override void Read(BinaryReader reader)
    {
      // Fields are read in exactly the order Write writes them: base data, address bytes, host,
      // timestamp, then the end-of-record marker. Changing one side without the other breaks
      // reading of existing cache files.
      base.Read(reader);
      byte[] addressBytes = null;
      BinaryFileUtility.ReadVarBinary1(reader, ref addressBytes, true);
      // The IPAddress constructor accepts the 4-byte or 16-byte arrays that GetAddressBytes
      // produces.
      _address = new IPAddress(addressBytes);
      BinaryFileUtility.ReadVarString1(reader, ref _host);
      BinaryFileUtility.ReadDateTime(reader, ref _utcTimestamp);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #region other-members

    private DateTime _utcTimestamp;
    private IPAddress _address;
    private string _host;

    #endregion
  }
}
