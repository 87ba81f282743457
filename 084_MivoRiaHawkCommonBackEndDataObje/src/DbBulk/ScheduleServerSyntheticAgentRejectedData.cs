/*
 * Holds one rejected synthetic-agent record, whose properties come from the base type
 * SyntheticAgentRejected, and moves it between several forms. It can be copied, ordered and
 * compared. It can be written as a compact binary record or as a short-keyed JSON dictionary, and
 * filled with random values. It can also be rendered for monitoring as JSON, CSV or HTML, either
 * as key/value lines or as one pivoted table row. In the pivoted HTML form, the header opens a
 * table with a heading row, each record's pivoted content adds one row, and the footer closes the
 * table. The binary form carries no dates, while the JSON form carries both CreateDate and
 * ChangeDate.
 */
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data.DbBulk;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
   /// <summary>
   /// Binary and JSON readers and writers each keep their own fixed field order or key set, so a
   /// property added to the base type must be added to each of them to survive a round trip.
   /// </summary>
   public class ScheduleServerSyntheticAgentRejectedData : SyntheticAgentRejected,
      IBinaryReaderWriter, IEquatable<ScheduleServerSyntheticAgentRejectedData>, IComparable<ScheduleServerSyntheticAgentRejectedData>,
      IJsonReaderWriter, IJsonReaderWriterDictionary,
      IMonitorHeaderContentFooterPivoted,
      IRandomize
   {
      public const string ClassName = nameof(ScheduleServerSyntheticAgentRejectedData);

      /// <summary>
      /// Each key is the class name, a dot and a member name, for example
      /// "ScheduleServerSyntheticAgentRejectedData.ChangeDate". RandomizeClientIdKey is built from
      /// ClientIdKey, so its text ends in ".ClientIdKey".
      /// </summary>
      public const string RandomizeChangeDateKey = ClassName + "." + nameof(ChangeDate);
      public const string RandomizeClientIdKey = ClassName + "." + nameof(ClientIdKey);
      public const string RandomizeCreateDateKey = ClassName + "." + nameof(CreateDate);
      public const string RandomizeIPAddressExternalKey = ClassName + "." + nameof(IPAddressExternal);
      public const string RandomizeIPAddressInternalKey = ClassName + "." + nameof(IPAddressInternal);
      public const string RandomizeLicenseKeyKey = ClassName + "." + nameof(LicenseKey);
      public const string RandomizeMachineNameKey = ClassName + "." + nameof(MachineName);
      public const string RandomizeMACAddressKey = ClassName + "." + nameof(MACAddress);
      public const string RandomizeMemoryCapacityKey = ClassName + "." + nameof(MemoryCapacity);
      public const string RandomizeNumberOfCoresKey = ClassName + "." + nameof(NumberOfCores);
      public const string RandomizeOSNameKey = ClassName + "." + nameof(OSName);
      public const string RandomizeStatusTypeIdKey = ClassName + "." + nameof(StatusTypeId);

      /// <summary>
      /// Short keys keep the JSON small. Read looks up the same constants that Write emits, so
      /// renaming one breaks reading JSON written before the change.
      /// </summary>
      private const string JsonKeyMachineName = "mn";
      private const string JsonKeyMACAddress = "mac";
      private const string JsonKeyStatusTypeId = "st";
      private const string JsonKeyIPAddressExternal = "ipe";
      private const string JsonKeyIPAddressInternal = "ipi";
      private const string JsonKeyNumberOfCores = "nc";
      private const string JsonKeyMemoryCapacity = "mc";
      private const string JsonKeyOSName = "os";
      private const string JsonKeyClientId = "cid";
      private const string JsonKeyLicenseKey = "lk";
      private const string JsonKeyCreateDate = "crd";
      private const string JsonKeyChangeDate = "cd";

      #region Randomize Param

      /// <summary>
      /// Static defaults handed to RandomizeUtility together with the caller's parameters
      /// dictionary. The two date defaults are only used when Randomize runs with handleDateFields
      /// set.
      /// </summary>
      private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 10);
      private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey, 10);
      private static readonly RandomizeParameter RandomizeStatusTypeId = new RandomizeParameter(RandomizeStatusTypeIdKey, new long[] { 1, 8 });
      private static readonly RandomizeParameter RandomizeNumberOfCores = new RandomizeParameter(RandomizeNumberOfCoresKey, 1, 1024);
      private static readonly RandomizeParameter RandomizeMemoryCapacity = new RandomizeParameter(RandomizeMemoryCapacityKey, 1, 1024);
      private static readonly RandomizeParameter RandomizeOSName = new EnglishStringRandomizeParameter(RandomizeOSNameKey, 10);
      private static readonly RandomizeParameter RandomizeClientId = new RandomizeParameter(RandomizeClientIdKey, 1, 1024);
      private static readonly RandomizeParameter RandomizeLicenseKey = new EnglishStringRandomizeParameter(RandomizeLicenseKeyKey, 10);
      private static readonly RandomizeParameter RandomizeCreateDate = new RandomizeParameter(RandomizeCreateDateKey, 1, 100);
      private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

      #endregion

      /// <summary>
      /// Leaves every property at its default, ready to be filled by Read or Randomize.
      /// </summary>
      public ScheduleServerSyntheticAgentRejectedData()
      {
         
      }

      /// <summary>
      /// Copies all twelve properties, dates included. AggregateData in the bulk file uses this to
      /// cache a separate instance rather than the caller's. A null copyFrom throws
      /// NullReferenceException.
      /// </summary>
      public ScheduleServerSyntheticAgentRejectedData(ScheduleServerSyntheticAgentRejectedData copyFrom)
      {
         MachineName = copyFrom.MachineName;
         MACAddress = copyFrom.MACAddress;
         StatusTypeId = copyFrom.StatusTypeId;
         IPAddressExternal = copyFrom.IPAddressExternal;
         IPAddressInternal = copyFrom.IPAddressInternal;
         NumberOfCores = copyFrom.NumberOfCores;
         MemoryCapacity = copyFrom.MemoryCapacity;
         OSName = copyFrom.OSName;
         ClientId = copyFrom.ClientId;
         LicenseKey = copyFrom.LicenseKey;
         ChangeDate = copyFrom.ChangeDate;
         CreateDate = copyFrom.CreateDate;
      }

      public ScheduleServerSyntheticAgentRejectedData(string machineName, string macAddress, byte statusTypeId, string ipAddressExternal, string ipAddressInternal, int numberOfCores, int memoryCapacity, string osName, int clientId, string licenseKey)
      {
         MachineName = machineName;
         MACAddress = macAddress;
         StatusTypeId = statusTypeId;
         IPAddressExternal = ipAddressExternal;
         IPAddressInternal = ipAddressInternal;
         NumberOfCores = numberOfCores;
         MemoryCapacity = memoryCapacity;
         OSName = osName;
         ClientId = clientId;
         LicenseKey = licenseKey;

         // UtcNow is read once, so CreateDate and ChangeDate hold exactly the same instant.
         var dt = DateTime.UtcNow;
         CreateDate = dt;
         ChangeDate = dt;
      }

      /// <summary>
      /// Orders by MachineName using culture-sensitive string comparison. A null MachineName on
      /// this instance, or a null other, throws.
      /// </summary>
      public int CompareTo(ScheduleServerSyntheticAgentRejectedData other)
      {
         return MachineName.CompareTo(other.MachineName);
      }

      /// <summary>
      /// The field order here is the binary record layout, and Read must consume it in the same
      /// order. Strings are variable-length, StatusTypeId takes one byte, and NumberOfCores,
      /// MemoryCapacity and ClientId take four bytes each. CreateDate and ChangeDate are not
      /// written.
      /// </summary>
      public virtual void Write(System.IO.BinaryWriter writer)
      {
         BinaryFileUtility.WriteVarString1(writer, MachineName);
         BinaryFileUtility.WriteVarString1(writer, MACAddress);
         writer.Write(StatusTypeId);
         BinaryFileUtility.WriteVarString1(writer, IPAddressExternal);
         BinaryFileUtility.WriteVarString1(writer, IPAddressInternal);
         writer.Write(NumberOfCores);
         writer.Write(MemoryCapacity);
         BinaryFileUtility.WriteVarString1(writer, OSName);
         // A null ClientId is written as 0, so it comes back from Read as 0 rather than null.
         writer.Write(ClientId.GetValueOrDefault());
         BinaryFileUtility.WriteVarString1(writer, LicenseKey);
         // The end-of-record marker lets Read confirm it stopped at a record boundary.
         BinaryFileUtility.WriteEndOfRecord(writer);
      }

      public virtual void Read(System.IO.BinaryReader reader)
      {
         // One buffer is reused. Each ReadVarString1 overwrites it, and the value is copied into
         // its property before the next read.
         string s = null;

         BinaryFileUtility.ReadVarString1(reader, ref s);
         MachineName = s;
         BinaryFileUtility.ReadVarString1(reader, ref s);
         MACAddress = s;
         StatusTypeId = reader.ReadByte();
         BinaryFileUtility.ReadVarString1(reader, ref s);
         IPAddressExternal = s;
         BinaryFileUtility.ReadVarString1(reader, ref s);
         IPAddressInternal = s;
         NumberOfCores = reader.ReadInt32();
         MemoryCapacity = reader.ReadInt32();
         BinaryFileUtility.ReadVarString1(reader, ref s);
         OSName = s;
         ClientId = reader.ReadInt32();
         BinaryFileUtility.ReadVarString1(reader, ref s);
         LicenseKey = s;
         // Dates are left untouched here, so a freshly constructed target keeps default dates
         // after a binary read.
         BinaryFileUtility.ReadEndOfRecord(reader);
      }

      /// <summary>
      /// Fills a fresh dictionary through the dictionary overload, then wraps it, so both JSON
      /// paths share one key set.
      /// </summary>
      public void Write(out JsonObject writer)
      {
         var dictionary = new Dictionary<string, JsonObject>();
         Write(dictionary);
         writer = new JsonObject(dictionary);
      }

      /// <summary>
      /// The builder adds its entries directly into the supplied dictionary, which is how the
      /// result reaches the caller. Unlike the binary form, both dates are included.
      /// </summary>
      public void Write(IDictionary<string, JsonObject> dictionary)
      {
         var builder = new JsonSerializationBuilder(dictionary)
            .AddEntry(JsonKeyMachineName, MachineName)
            .AddEntry(JsonKeyMACAddress, MACAddress)
            .AddEntry(JsonKeyStatusTypeId, StatusTypeId)
            .AddEntry(JsonKeyIPAddressExternal, IPAddressExternal)
            .AddEntry(JsonKeyIPAddressInternal, IPAddressInternal)
            .AddEntry(JsonKeyNumberOfCores, NumberOfCores)
            .AddEntry(JsonKeyMemoryCapacity, MemoryCapacity)
            .AddEntry(JsonKeyOSName, OSName)
            .AddEntry(JsonKeyClientId, ClientId)
            .AddEntry(JsonKeyLicenseKey, LicenseKey)
            .AddEntry(JsonKeyCreateDate, CreateDate)
            .AddEntry(JsonKeyChangeDate, ChangeDate);
      }

      public void Read(JsonObject reader)
      {
         // The object is checked with ValidateDictionary before its DictionaryObject is used.
         reader.ValidateDictionary();
         Read(reader.DictionaryObject);
      }

      /// <summary>
      /// Lookups are by key, so the order of entries in the incoming dictionary does not matter.
      /// The order of these assignments differs from Write without effect.
      /// </summary>
      public void Read(IDictionary<string, JsonObject> reader)
      {
         var deserialize = new JsonDeserializer(reader);
         MachineName = deserialize.GetString(JsonKeyMachineName);
         MACAddress = deserialize.GetString(JsonKeyMACAddress);
         IPAddressExternal = deserialize.GetString(JsonKeyIPAddressExternal);
         IPAddressInternal = deserialize.GetString(JsonKeyIPAddressInternal);
         StatusTypeId = (byte)deserialize.GetByte(JsonKeyStatusTypeId);
         NumberOfCores = deserialize.GetInt(JsonKeyNumberOfCores);
         MemoryCapacity = deserialize.GetInt(JsonKeyMemoryCapacity);
         OSName = deserialize.GetString(JsonKeyOSName);
         ClientId = deserialize.GetInt(JsonKeyClientId);
         LicenseKey = deserialize.GetString(JsonKeyLicenseKey);
         CreateDate = deserialize.GetDateTime(JsonKeyCreateDate);
         ChangeDate = deserialize.GetDateTime(JsonKeyChangeDate);
      }

      /// <summary>
      /// Size hint for dictionaries built from this record. Write adds twelve keys, so the hint
      /// covers them all.
      /// </summary>
      public int DictionaryCapacity { get { return 13; } }

      /// <summary>
      /// Dates are ignored, so two records that differ only in CreateDate or ChangeDate count as
      /// equal.
      /// </summary>
      public bool Equals(ScheduleServerSyntheticAgentRejectedData other)
      {
         return Equals(other, false);
      }

      public bool Equals(ScheduleServerSyntheticAgentRejectedData other, bool checkDateFields)
      {
         // string.Equals is ordinal and treats two nulls as equal. The nullable ClientId is equal
         // when both values are null or both hold the same number. A null other throws.
         return string.Equals(MachineName, other.MachineName) &&
                string.Equals(MACAddress, other.MACAddress) &&
                StatusTypeId.Equals(other.StatusTypeId) &&
                string.Equals(IPAddressExternal, other.IPAddressExternal) &&
                string.Equals(IPAddressInternal, other.IPAddressInternal) &&
                NumberOfCores.Equals(other.NumberOfCores) &&
                MemoryCapacity.Equals(other.MemoryCapacity) &&
                string.Equals(OSName, other.OSName) &&
                ClientId.Equals(other.ClientId) &&
                string.Equals(LicenseKey, other.LicenseKey) &&
                (!checkDateFields || (ChangeDate.Equals(other.ChangeDate) && CreateDate.Equals(other.CreateDate)));
      }

      /// <summary>
      /// JSON output needs no header. Every other format gets its header from
      /// MonitorQuerySingleton.
      /// </summary>
      public string GetMonitorHeader(MonitorFormat format)
      {
         switch (format)
         {
            case MonitorFormat.Json: return string.Empty;
            default:
            {
               return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
            }
         }
      }

      public string GetMonitorHeaderPivoted(MonitorFormat format)
      {
         switch (format)
         {
            case MonitorFormat.Json: return string.Empty;
            case MonitorFormat.Csv:
            {
               // The column order, with Change-Date before Create-Date, matches the row that
               // GetMonitorContentPivoted builds for CSV.
               return "Machine-Name,MAC-Address,Status-Type,IP-Address-External,IP-Address-Internal,#-Cores,Memory-Capacity,OS-Name,Client-Id,License-Key,Change-Date,Create-Date" + Environment.NewLine;
            }
            default:
            {
               // The table is opened but not closed here. GetMonitorFooter closes it after the
               // pivoted rows.
               var htmlWriter = new HtmlWriter();
               htmlWriter
                  .Table()
                  .Tr()
                  .Th("Machine-Name").Th("MAC-Address").Th("Status-Type").Th("IP-Address-External").Th("IP-Address-Internal").Th("#-Cores").Th("Memory-Capacity").Th("OS-Name").Th("Client-Id").Th("License-Key").Th("Change-Date").Th("Create-Date")
                  .TrEnd();
               return htmlWriter.ToString();
            }
         }
      }

      /// <summary>
      /// Renders one record as key/value pairs. The pivoted variant renders it as a single table
      /// row instead.
      /// </summary>
      public string GetMonitorContent(MonitorFormat format)
      {
         switch (format)
         {
            case MonitorFormat.Json:
               {
                  JsonObject jsonObject;
                  Write(out jsonObject);
                  return jsonObject.ToString();
               }
            case MonitorFormat.Csv:
               {
                  var sb = new StringBuilder();
                  sb.Append($"Machine-Name,{MachineName}\r\n")
                     .Append($"MAC-Address,{MACAddress}\r\n")
                     .Append($"Status-Type,{(AvailableStatusType)(int)StatusTypeId}\r\n")
                     .Append($"IP-Address-External,{IPAddressExternal}\r\n")
                     .Append($"IP-Address-Internal,{IPAddressInternal}\r\n")
                     .Append($"#-Cores,{NumberOfCores}\r\n")
                     .Append($"Memory-Capacity,{MemoryCapacity}\r\n")
                     .Append($"OS-Name,{OSName}\r\n")
                     .Append($"Client-Id,{ClientId}\r\n")
                     .Append($"License-Key,{LicenseKey}\r\n")
                     .Append($"Change-Date,{ChangeDate.GetString(DateTimeUtility.Format.DateTimeIso)}\r\n")
                     .Append($"Create-Date,{CreateDate.GetString(DateTimeUtility.Format.DateTimeIso)}\r\n");
                  return sb.ToString();
               }
            default:
               {
                  var htmlWriter = new HtmlWriter();
                  htmlWriter
                     .TableKeyValueRecord("Machine-Name", MachineName)
                     .TableKeyValueRecord("MAC-Address", MACAddress)
                     .TableKeyValueRecord("Status-Type", (AvailableStatusType)StatusTypeId)
                     .TableKeyValueRecord("IP-Address-External", IPAddressExternal)
                     .TableKeyValueRecord("IP-Address-Internal", IPAddressInternal)
                     .TableKeyValueRecord("#-Cores", NumberOfCores)
                     .TableKeyValueRecord("Memory-Capacity", MemoryCapacity)
                     .TableKeyValueRecord("OS-Name", OSName)
                     .TableKeyValueRecord("Client-Id", ClientId)
                     .TableKeyValueRecord("License-Key", LicenseKey)
                     .TableKeyValueRecord("Change-Date", ChangeDate.GetString(DateTimeUtility.Format.DateTimeIso))
                     .TableKeyValueRecord("Create-Date", CreateDate.GetString(DateTimeUtility.Format.DateTimeIso))
                     .TrEnd();
                  return htmlWriter.ToString();
               }
         }
      }

      /// <summary>
      /// The CSV and HTML forms here emit only one row, so a full table needs the pivoted header
      /// first and the footer last.
      /// </summary>
      public string GetMonitorContentPivoted(MonitorFormat format)
      {
         switch (format)
         {
            case MonitorFormat.Json:
               {
                  JsonObject jsonObject;
                  Write(out jsonObject);
                  return jsonObject.ToString();
               }
            case MonitorFormat.Csv:
               {
                  return $"{MachineName},{MACAddress},{(AvailableStatusType)StatusTypeId},{IPAddressExternal},{IPAddressInternal},{NumberOfCores},{MemoryCapacity},{OSName},{ClientId},{LicenseKey},{ChangeDate.GetString(DateTimeUtility.Format.DateTimeIso)},{CreateDate.GetString(DateTimeUtility.Format.DateTimeIso)}" + Environment.NewLine;
               }
            default:
               {
                  var htmlWriter = new HtmlWriter();
                  htmlWriter
                     .Tr()
                     .Td(MachineName).Td(MACAddress).Td((AvailableStatusType)StatusTypeId).Td(IPAddressExternal).Td(IPAddressInternal).Td(NumberOfCores).Td(MemoryCapacity).Td(OSName).Td(ClientId).Td(LicenseKey).Td(ChangeDate.GetString(DateTimeUtility.Format.DateTimeIso)).Td(CreateDate.GetString(DateTimeUtility.Format.DateTimeIso));
                  return htmlWriter.ToString();
               }
         }
      }

      public string GetMonitorFooter(MonitorFormat format)
      {
         // Only HTML needs a closing tag. Every other format gets an empty footer.
         return format == MonitorFormat.Html ? HtmlUtility.TableEnd() : string.Empty;
      }

      #region IRandomize

      /// <summary>
      /// Leaves CreateDate and ChangeDate unchanged.
      /// </summary>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         Randomize(parameters, false);
      }

      public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool handleDateFields)
      {
         MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
         MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
         StatusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);
         // IP addresses are drawn without a parameter, so the parameters dictionary cannot shape
         // them.
         IPAddressExternal = RandomizeUtility.RandomIPv4Address();
         IPAddressInternal = RandomizeUtility.RandomIPv4Address();
         NumberOfCores = RandomizeUtility.RandomInt(parameters, RandomizeNumberOfCores);
         MemoryCapacity = RandomizeUtility.RandomInt(parameters, RandomizeMemoryCapacity);
         OSName = RandomizeUtility.RandomString(parameters, RandomizeOSName);
         ClientId = RandomizeUtility.RandomInt(parameters, RandomizeClientId);
         LicenseKey = RandomizeUtility.RandomString(parameters, RandomizeLicenseKey);
         // Dates are only replaced when requested, which lets a caller keep real timestamps while
         // randomizing the other fields.
         if (handleDateFields)
         {
            CreateDate = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDate);
            ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
         }
      }

      #endregion IRandomize

      /// <summary>
      /// The argument is a cutoff instant, not a duration. For example, with ChangeDate at 10:00
      /// and a cutoff of 10:00, the record counts as expired, while a ChangeDate of 10:01 does not.
      /// </summary>
      public bool IsExpired(DateTime minAgeToExpire)
      {
         return ChangeDate <= minAgeToExpire;
      }
   }
}
