/*
 * Carries one rejected synthetic-agent record and converts it to and from three forms: a compact
 * binary record, a short-keyed JSON dictionary, and monitor text in JSON, CSV or HTML. Binary Read
 * must consume fields in exactly the order Write emits them. Neither binary method handles the two
 * dates, so after a binary round trip CreateDate and ChangeDate keep whatever the instance already
 * held. Monitor output is assembled as header, then content per record, then footer, and the
 * pivoted variants produce one table row per record. Randomize fills the same properties with test
 * data, and IsExpired compares ChangeDate with a cutoff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    /// <summary>
    /// The record properties come from the base SyntheticAgentRejected type. This class declares no
    /// instance fields of its own and only adds serialization, comparison, monitoring and
    /// randomizing over those properties.
    /// </summary>
    public class ScheduleServerSyntheticAgentRejectedData : DataObjectsEF.SyntheticAgentRejected, IBinaryReaderWriter, IEquatable<ScheduleServerSyntheticAgentRejectedData>, IComparable<ScheduleServerSyntheticAgentRejectedData>, IJsonReaderWriterDictionary, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const string ClassName = "ScheduleServerSyntheticAgentRejectedData";
        /// <summary>
        /// Each Randomize*Key constant is built from ClassName plus a property suffix and is passed
        /// to the matching static RandomizeParameter default further down.
        /// </summary>
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeClientIdKey = ClassName + ".ClientIdKey";
        public const string RandomizeCreateDateKey = ClassName + ".CreateDate";
        public const string RandomizeIPAddressExternalKey = ClassName + ".IPAddressExternal";
        public const string RandomizeIPAddressInternalKey = ClassName + ".IPAddressInternal";
        public const string RandomizeLicenseKeyKey = ClassName + ".LicenseKey";
        public const string RandomizeMACAddressKey = ClassName + ".MACAddress";
        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        public const string RandomizeMemoryCapacityKey = ClassName + ".MemoryCapacity";
        public const string RandomizeNumberOfCoresKey = ClassName + ".NumberOfCores";
        public const string RandomizeOSNameKey = ClassName + ".OSName";
        public const string RandomizeStatusTypeIdKey = ClassName + ".StatusTypeId";


        #region Members

        /// <summary>
        /// Write and Read both use these short JSON names. Renaming one changes what Read looks
        /// for, so JSON written under the old name no longer fills that property.
        /// </summary>
        private const string JsonKeyCreateDate = "crd";
        private const string JsonKeyClientId = "cid";
        private const string JsonKeyChangeDate = "cd";
        private const string JsonKeyIPAddressExternal = "ipe";
        private const string JsonKeyIPAddressInternal = "ipi";
        private const string JsonKeyLicenseKey = "lk";
        private const string JsonKeyMACAddress = "mac";
        private const string JsonKeyMachineName = "mn";
        private const string JsonKeyMemoryCapacity = "mc";
        private const string JsonKeyNumberOfCores = "nc";
        private const string JsonKeyOSName = "os";
        private const string JsonKeyStatusTypeId = "st";

        #endregion

        #region Collection

        /// <summary>
        /// Size hint for the JSON dictionary; Write(IDictionary) adds twelve entries to it.
        /// </summary>
        public int DictionaryCapacity => 13;

        #endregion

        #region Constructor

        public ScheduleServerSyntheticAgentRejectedData()
        {
        }

        /// <summary>
        /// Copies all twelve properties, dates included. Strings are immutable, so the copy does
        /// not change when the source object is later modified. A null copyFrom throws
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

        /// <summary>
        /// Both timestamps take one UtcNow reading, so a new record starts with CreateDate equal to
        /// ChangeDate.
        /// </summary>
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
            var dateTimeNow = DateTime.UtcNow;
            CreateDate = dateTimeNow;
            ChangeDate = dateTimeNow;
        }

        #endregion

        #region Include IComparable

        /// <summary>
        /// Orders by MachineName alone, using the culture-sensitive string.CompareTo. Records that
        /// differ only in other fields compare as 0. A null MachineName on this instance, or a null
        /// other, throws.
        /// </summary>
        public int CompareTo(ScheduleServerSyntheticAgentRejectedData other)
        {
            return MachineName.CompareTo(other.MachineName);
        }

        #endregion

        #region Write IBinaryWriter

        /// <summary>
        /// Writes the fixed field order that Read expects, then an end-of-record marker. CreateDate
        /// and ChangeDate are not part of the binary record.
        /// </summary>
        public virtual void Write(BinaryWriter writer)
        {
            BinaryFileUtility.WriteVarString1(writer, MachineName);
            BinaryFileUtility.WriteVarString1(writer, MACAddress);
            writer.Write(StatusTypeId);
            BinaryFileUtility.WriteVarString1(writer, IPAddressExternal);
            BinaryFileUtility.WriteVarString1(writer, IPAddressInternal);
            writer.Write(NumberOfCores);
            writer.Write(MemoryCapacity);
            BinaryFileUtility.WriteVarString1(writer, OSName);
            // GetValueOrDefault writes a null ClientId as 0, so after Read that value comes back
            // as 0 rather than null.
            writer.Write(ClientId.GetValueOrDefault());
            BinaryFileUtility.WriteVarString1(writer, LicenseKey);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion

        #region Read IBinaryReader

        /// <summary>
        /// Mirrors Write step by step: a byte for StatusTypeId, Int32 for the three numeric fields,
        /// and var-strings elsewhere. Any change to Write's order or types must be made here too,
        /// or every later field is misread.
        /// </summary>
        public virtual void Read(BinaryReader reader)
        {
            string tempString = null;
            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            MachineName = tempString;

            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            MACAddress = tempString;

            StatusTypeId = reader.ReadByte();

            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            IPAddressExternal = tempString;

            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            IPAddressInternal = tempString;

            NumberOfCores = reader.ReadInt32();
            MemoryCapacity = reader.ReadInt32();

            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            OSName = tempString;

            ClientId = reader.ReadInt32();

            BinaryFileUtility.ReadVarString1(reader, ref tempString);
            LicenseKey = tempString;

            // Consumes the end-of-record marker that Write appends after LicenseKey.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region Write IJsonWriterDictionary

        /// <summary>
        /// Builds a new dictionary, fills it through Write(IDictionary), and wraps it. The JSON
        /// monitor views use this method, so they carry the same keys as dictionary writes.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Adds all twelve properties, dates included, under the JsonKey names. The builder's
        /// return value is discarded because the entries go into the caller's dictionary.
        /// </summary>
        public void Write(IDictionary<string, JsonObject> dictionary)
        {
            var jsonBuilder = new JsonSerializationBuilder(dictionary);
            _ = jsonBuilder.AddEntry(JsonKeyMachineName, MachineName)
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

        #endregion

        #region Read IJsonReaderDictionary

        /// <summary>
        /// Checks that the JSON value is a dictionary before handing its contents to
        /// Read(IDictionary).
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// Reads every key that Write produces. Unlike the binary path, this restores CreateDate
        /// and ChangeDate.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader)
        {
            var jsonReader = new JsonDeserializer(reader);
            MachineName = jsonReader.GetString(JsonKeyMachineName);
            MACAddress = jsonReader.GetString(JsonKeyMACAddress);
            IPAddressExternal = jsonReader.GetString(JsonKeyIPAddressExternal);
            IPAddressInternal = jsonReader.GetString(JsonKeyIPAddressInternal);
            StatusTypeId = jsonReader.GetByte(JsonKeyStatusTypeId);
            NumberOfCores = jsonReader.GetInt(JsonKeyNumberOfCores);
            MemoryCapacity = jsonReader.GetInt(JsonKeyMemoryCapacity);
            OSName = jsonReader.GetString(JsonKeyOSName);
            ClientId = jsonReader.GetInt(JsonKeyClientId);
            LicenseKey = jsonReader.GetString(JsonKeyLicenseKey);
            CreateDate = jsonReader.GetDateTime(JsonKeyCreateDate);
            ChangeDate = jsonReader.GetDateTime(JsonKeyChangeDate);
        }

        #endregion

        #region Include IEquatable

        /// <summary>
        /// Default equality ignores both dates, so two records built by the field constructor at
        /// different moments can still be equal.
        /// </summary>
        public bool Equals(ScheduleServerSyntheticAgentRejectedData other)
        {
            return Equals(other, false);
        }

        /// <summary>
        /// Compares the ten non-date properties using ordinal string equality and value equality;
        /// two null ClientId values count as equal. checkDateFields adds both dates: two copies
        /// whose ChangeDate differs by one second are equal with false and unequal with true. other
        /// must not be null, since its members are read directly.
        /// </summary>
        public bool Equals(ScheduleServerSyntheticAgentRejectedData other, bool checkDateFields)
        {
            return string.Equals(MachineName, other.MachineName) && string.Equals(MACAddress, other.MACAddress) &&
                   StatusTypeId.Equals(other.StatusTypeId) && string.Equals(IPAddressExternal, other.IPAddressExternal) && string.Equals(IPAddressInternal, other.IPAddressInternal) &&
                   NumberOfCores.Equals(other.NumberOfCores) && MemoryCapacity.Equals(other.MemoryCapacity) && string.Equals(OSName, other.OSName) &&
                   ClientId.Equals(other.ClientId) && string.Equals(LicenseKey, other.LicenseKey) &&
                   (!checkDateFields || (ChangeDate.Equals(other.ChangeDate) && CreateDate.Equals(other.CreateDate)));
        }

        #endregion

        #region Include IMonitorHeaderContentFooter

        /// <summary>
        /// JSON output has no header. Every other format takes the shared key-value header from
        /// MonitorQuerySingleton.
        /// </summary>
        public string GetMonitorHeader(MonitorFormat format)
        {
            if (format == MonitorFormat.Json) return string.Empty;
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        #endregion

        #region Include IMonitorHeaderContentFooterPivoted

        /// <summary>
        /// Column titles follow the order in which GetMonitorContentPivoted writes values, with
        /// Change-Date before Create-Date. A new column has to be added to both methods.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Json:
                    return string.Empty;
                case MonitorFormat.Csv:
                    return "Machine-Name,MAC-Address,Status-Type,IP-Address-External,IP-Address-Internal,#-Cores,Memory-Capacity,OS-Name,Client-Id,License-Key,Change-Date,Create-Date" + Environment.NewLine;
                // Any format other than JSON and CSV gets an HTML table start and a header row.
                // The table is left open for rows, and GetMonitorFooter closes it.
                default:
                    var bufferedHeader = new HtmlWriter();
                    bufferedHeader.Table().Tr()
                        .Th("Machine-Name")
                        .Th("MAC-Address")
                        .Th("Status-Type")
                        .Th("IP-Address-External")
                        .Th("IP-Address-Internal")
                        .Th("#-Cores")
                        .Th("Memory-Capacity")
                        .Th("OS-Name")
                        .Th("Client-Id")
                        .Th("License-Key")
                        .Th("Change-Date")
                        .Th("Create-Date")
                        .TrEnd();
                    return bufferedHeader.ToString();
            }
        }

        /// <summary>
        /// Key/value view of a single record. Status-Type shows the AvailableStatusType member name
        /// for StatusTypeId; a byte value with no matching member prints as its number.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Json:
                    JsonObject jsonObject;
                    Write(out jsonObject);
                    return jsonObject.ToString();
                case MonitorFormat.Csv:
                    // These CSV lines end in CRLF, while the pivoted CSV row ends in
                    // Environment.NewLine. Dates use the DateTimeMillisecond1324 format here and
                    // in every other non-JSON view.
                    var bufferedCsv = new StringBuilder();
                    _ = bufferedCsv.Append($"Machine-Name,{MachineName}\r\n")
                        .Append($"MAC-Address,{MACAddress}\r\n")
                        .Append($"Status-Type,{(AvailableStatusType)StatusTypeId}\r\n")
                        .Append($"IP-Address-External,{IPAddressExternal}\r\n")
                        .Append($"IP-Address-Internal,{IPAddressInternal}\r\n")
                        .Append($"#-Cores,{NumberOfCores}\r\n")
                        .Append($"Memory-Capacity,{MemoryCapacity}\r\n")
                        .Append($"OS-Name,{OSName}\r\n")
                        .Append($"Client-Id,{ClientId}\r\n")
                        .Append($"License-Key,{LicenseKey}\r\n")
                        .Append($"Change-Date,{DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTimeMillisecond1324)}\r\n")
                        .Append($"Create-Date,{DateTimeUtility.GetString(CreateDate, DateTimeUtility.Format.DateTimeMillisecond1324)}\r\n");
                    return bufferedCsv.ToString();
                default:
                    var bufferedHtml = new HtmlWriter();
                    bufferedHtml
                        .TableKeyValueRecord("Machine-Name", MachineName)
                        .TableKeyValueRecord("MAC-Address", MACAddress)
                        .TableKeyValueRecord("Status-Type", ((AvailableStatusType)StatusTypeId).ToString())
                        .TableKeyValueRecord("IP-Address-External", IPAddressExternal)
                        .TableKeyValueRecord("IP-Address-Internal", IPAddressInternal)
                        .TableKeyValueRecord("#-Cores", NumberOfCores)
                        .TableKeyValueRecord("Memory-Capacity", MemoryCapacity)
                        .TableKeyValueRecord("OS-Name", OSName)
                        .TableKeyValueRecord("Client-Id", ClientId)
                        .TableKeyValueRecord("License-Key", LicenseKey)
                        .TableKeyValueRecord("Change-Date", DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTimeMillisecond1324))
                        .TableKeyValueRecord("Create-Date", DateTimeUtility.GetString(CreateDate, DateTimeUtility.Format.DateTimeMillisecond1324))
                        .TrEnd();
                    return bufferedHtml.ToString();
            }
        }

        /// <summary>
        /// One row per record, written for the table that GetMonitorHeaderPivoted opened, with
        /// values in the header's column order. The JSON case returns the same object text as
        /// GetMonitorContent.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            switch (format)
            {
                case MonitorFormat.Json:
                    JsonObject jsonObject;
                    Write(out jsonObject);
                    return jsonObject.ToString();
                case MonitorFormat.Csv:
                    return $"{MachineName},{MACAddress},{(AvailableStatusType)StatusTypeId},{IPAddressExternal},{IPAddressInternal},{NumberOfCores},{MemoryCapacity},{OSName},{ClientId},{LicenseKey},{DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTimeMillisecond1324)},{DateTimeUtility.GetString(CreateDate, DateTimeUtility.Format.DateTimeMillisecond1324)}{Environment.NewLine}";
                default:
                    var bufferedHtml = new HtmlWriter();
                    bufferedHtml.Tr()
                        .Td(MachineName)
                        .Td(MACAddress)
                        .Td((AvailableStatusType)StatusTypeId)
                        .Td(IPAddressExternal)
                        .Td(IPAddressInternal)
                        .Td(NumberOfCores)
                        .Td(MemoryCapacity)
                        .Td(OSName)
                        .Td(ClientId)
                        .Td(LicenseKey)
                        .Td(DateTimeUtility.GetString(ChangeDate, DateTimeUtility.Format.DateTimeMillisecond1324))
                        .Td(DateTimeUtility.GetString(CreateDate, DateTimeUtility.Format.DateTimeMillisecond1324));
                    return bufferedHtml.ToString();
            }
        }

        /// <summary>
        /// Only HTML needs the closing tag for the table opened by the header. JSON and CSV end
        /// with an empty string.
        /// </summary>
        public string GetMonitorFooter(MonitorFormat format)
        {
            return format == MonitorFormat.Html ? HtmlUtility.TableEnd() : string.Empty;
        }

        #endregion

        #region Randomize IRandomize

        /// <summary>
        /// Static defaults, each built with its matching public key. ClientId, MemoryCapacity and
        /// NumberOfCores take the numeric arguments 1 and 1024, and the two dates take 1 and 100.
        /// The four strings use EnglishStringRandomizeParameter with argument 10, and StatusTypeId
        /// takes the array {1, 8}.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        private static readonly RandomizeParameter RandomizeClientId = new RandomizeParameter(RandomizeClientIdKey, 1, 1024);
        private static readonly RandomizeParameter RandomizeCreateDate = new RandomizeParameter(RandomizeCreateDateKey, 1, 100);
        private static readonly RandomizeParameter RandomizeLicenseKey = new EnglishStringRandomizeParameter(RandomizeLicenseKeyKey, 10);
        private static readonly RandomizeParameter RandomizeMACAddress = new EnglishStringRandomizeParameter(RandomizeMACAddressKey, 10);
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, 10);
        private static readonly RandomizeParameter RandomizeMemoryCapacity = new RandomizeParameter(RandomizeMemoryCapacityKey, 1, 1024);
        private static readonly RandomizeParameter RandomizeNumberOfCores = new RandomizeParameter(RandomizeNumberOfCoresKey, 1, 1024);
        private static readonly RandomizeParameter RandomizeOSName = new EnglishStringRandomizeParameter(RandomizeOSNameKey, 10);
        private static readonly RandomizeParameter RandomizeStatusTypeId = new RandomizeParameter(RandomizeStatusTypeIdKey, new long[] { 1, 8 });

        /// <summary>
        /// Leaves CreateDate and ChangeDate unchanged.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Randomize(parameters, false);
        }

        /// <summary>
        /// Hands the caller's parameters and each static default to RandomizeUtility. Both IP
        /// addresses come from RandomIPv4Address, which takes no parameters, so the dictionary has
        /// no effect on them.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool handleDateFields)
        {
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
            MACAddress = RandomizeUtility.RandomString(parameters, RandomizeMACAddress);
            StatusTypeId = RandomizeUtility.RandomByte(parameters, RandomizeStatusTypeId);
            IPAddressExternal = RandomizeUtility.RandomIPv4Address();
            IPAddressInternal = RandomizeUtility.RandomIPv4Address();
            NumberOfCores = RandomizeUtility.RandomInt(parameters, RandomizeNumberOfCores);
            MemoryCapacity = RandomizeUtility.RandomInt(parameters, RandomizeMemoryCapacity);
            OSName = RandomizeUtility.RandomString(parameters, RandomizeOSName);
            ClientId = RandomizeUtility.RandomInt(parameters, RandomizeClientId);
            LicenseKey = RandomizeUtility.RandomString(parameters, RandomizeLicenseKey);
            // Dates change only when handleDateFields is true, so callers that rely on the
            // constructor timestamps keep them.
            if (!handleDateFields) return;
            CreateDate = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDate);
            ChangeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
        }

        #endregion

        /// <summary>
        /// The cutoff is inclusive: a ChangeDate equal to minAgeToExpire counts as expired. For
        /// example, with the cutoff at now minus 10 minutes, a record changed 15 minutes ago
        /// returns true and one changed 5 minutes ago returns false.
        /// </summary>
        public bool IsExpired(DateTime minAgeToExpire)
        {
            return ChangeDate <= minAgeToExpire;
        }
    }
}
