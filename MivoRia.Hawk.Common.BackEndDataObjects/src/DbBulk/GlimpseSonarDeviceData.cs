/*
 * Holds one sonar device record, identified by division, user and sonar group, and converts it
 * between several forms: a fixed-order binary record, a dictionary keyed by single bytes, random
 * test values and HTML monitor table fragments. The binary Read and Write must list the fields in
 * the same order. The byte-keyed Read and Write must use the same key constants and defaults. The
 * pivoted monitor methods split one table across calls: GetMonitorHeaderPivoted opens it with a
 * header row, GetMonitorContentPivoted adds one row per record, and GetMonitorFooter closes it.
 * SonarDeviceKey joins the three identifying fields into one string, and Key exposes that string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class GlimpseSonarDeviceData :
        GlimpseSonarDevice,
        IBinaryReaderWriter
        , IJsonReaderWriterByteDictionary
        , IMonitorHeaderContentFooterPivoted
        , IEquatable<GlimpseSonarDeviceData>
        , IRandomize
        , IKey
    {
        public const string ClassName = "GlimpseSonarDeviceData";
        /// <summary>
        /// Placed between each pair of key parts by GetSonarDeviceKey.
        /// </summary>
        public const char KeySeperator = '-';
        /// <summary>
        /// Keys with which the default randomize parameters below are built. Randomize passes the
        /// caller's dictionary to RandomizeUtility together with each of those defaults.
        /// </summary>
        public const string RandomizeUserIdKey = ClassName + ".UserId";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeDeviceFlagsKey = ClassName + ".DeviceFlags";
        public const string RandomizeDeviceNameKey = ClassName + ".DeviceName";
        public const string RandomizeGlimpseSonarGroupIdKey = ClassName + ".GlimpseSonarGroupId";
        public const string RandomizeLastActivityDateKey = ClassName + ".LastActivityDate";
        public const string RandomizeIsUninstalledKey = ClassName + "IsUninstalled"; // Does not match the field name


        /// <summary>
        /// Default ranges for Randomize, built once per type. The user id bound reaches
        /// Int64.MaxValue, while the division and group id bounds stop at Int32.MaxValue, in line
        /// with the long and int types the key format takes.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1L, Int64.MaxValue);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1L, Int32.MaxValue);
        /// <summary>
        /// The upper bound is the largest numeric value among the
        /// AvailableGlimpseSonarDeviceBitFlags members, found once when the type initializes.
        /// Cast&lt;int&gt; unboxes each boxed member, which requires the enum to be int-backed.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceFlags = new RandomizeParameter(RandomizeDeviceFlagsKey, 0L, Enum.GetValues(typeof(AvailableGlimpseSonarDeviceBitFlags)).Cast<int>().Max());
        /// <summary>
        /// Device names are random English strings built with 4 and 15 as the length arguments.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDeviceName = new EnglishStringRandomizeParameter(RandomizeDeviceNameKey, 4, 15);
        private static readonly RandomizeParameter RandomizeGlimpseSonarGroup = new RandomizeParameter(RandomizeGlimpseSonarGroupIdKey, 1L, Int32.MaxValue);
        private static readonly RandomizeParameter RandomizeLastActivityDate = new RandomizeParameter(RandomizeLastActivityDateKey, 1L, 100L);
        /// <summary>
        /// A shared boolean parameter instance is used as it is, rather than a numeric range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsUninstalled = FalseBooleanRandomizeParameter.Instance;

        /// <summary>
        /// Single-byte keys for the dictionary form. Read and Write must use the same constant for
        /// each field.
        /// </summary>
        const byte ByteKeyUserId                = 01;
        const byte ByteKeyDivisionId            = 02;
        const byte ByteKeyDeviceName            = 03;
        const byte ByteKeyGlimpseSonarGroupId   = 04;
        /// <summary>
        /// Keys 5 and 6 are not read or written by either dictionary method, and device flags are
        /// stored under key 9 instead.
        /// </summary>
        const byte ByteKeyDeviceFlags_deprecated= 05;
        const byte ByteKeyStatusTypeId_deprecated = 06;
        const byte ByteKeyLastActivityDate      = 07;
        const byte ByteKeyIsUninstalled         = 08;
        const byte ByteKeyDeviceFlags           = 09;


        /// <summary>
        /// A fixed 13, which is more than the seven entries Write adds.
        /// </summary>
        public int DictionaryCapacity { get { return 13; } }

        public GlimpseSonarDeviceData()
        {
        }

        /// <summary>
        /// Satisfies IKey with the composite string key, which is rebuilt on each access.
        /// </summary>
        public object Key => SonarDeviceKey;

        /// <summary>
        /// Copies all seven record fields. A null copyFrom throws NullReferenceException on the
        /// first access.
        /// </summary>
        public GlimpseSonarDeviceData(GlimpseSonarDeviceData copyFrom)
        {
            UserId = copyFrom.UserId;
            DivisionId = copyFrom.DivisionId;
            DeviceFlags = copyFrom.DeviceFlags;
            DeviceName = copyFrom.DeviceName;
            GlimpseSonarGroupId = copyFrom.GlimpseSonarGroupId;
            LastActivityDate = copyFrom.LastActivityDate;
            IsUninstalled = copyFrom.IsUninstalled;
        }

        public string SonarDeviceKey => GetSonarDeviceKey(this);

        public static string GetSonarDeviceKey(GlimpseSonarDeviceData device)
        {
            return GetSonarDeviceKey(device.DivisionId, device.UserId, device.GlimpseSonarGroupId);
        }

        public static string GetSonarDeviceKey(int divisionId, long userId, int sonarGroupId)
        {
            // Example: division 7, user 42 and group 3 give "7-42-3". The {1} placeholder is
            // reused for both separators.
            return string.Format("{0}{1}{2}{1}{3}", divisionId, KeySeperator, userId, sonarGroupId);
        }

        #region IBinaryFileWriter
        /// <summary>
        /// Fields must be read in exactly the order Write emits them: division, user, group, name,
        /// last activity, uninstalled flag, device flags, then the end-of-record marker. Changing
        /// one side without the other misaligns every later field and record in the stream.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            DivisionId = reader.ReadInt32();
            UserId = reader.ReadInt64();
            GlimpseSonarGroupId = reader.ReadInt32();
            // Properties cannot be passed by ref, so the utility fills locals that are then copied
            // into the properties.
            string deviceName = null;
            BinaryFileUtility.ReadVarString1(reader, ref deviceName);
            DeviceName = deviceName;
            DateTime lastActivityDate = default(DateTime);
            BinaryFileUtility.ReadDateTime(reader, ref lastActivityDate);
            LastActivityDate = lastActivityDate;
            IsUninstalled = reader.ReadBoolean();
            DeviceFlags = reader.ReadInt32();
            // Consumes the marker that WriteEndOfRecord put after the last field.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(DivisionId);
            writer.Write(UserId);
            writer.Write(GlimpseSonarGroupId);
            BinaryFileUtility.WriteVarString1(writer, DeviceName);
            BinaryFileUtility.WriteDateTime(writer, LastActivityDate);
            writer.Write(IsUninstalled);
            writer.Write(DeviceFlags);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        #endregion

        /// <summary>
        /// Each getter receives the same default that Write passes to AddEntry for that key, so
        /// both sides agree on the value that stands for an absent entry.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            JsonByteDeserializer json = new JsonByteDeserializer(reader);
            UserId = json.GetLong(ByteKeyUserId, 0);
            DivisionId = json.GetInt(ByteKeyDivisionId, 0);
            DeviceName = json.GetString(ByteKeyDeviceName, null);
            GlimpseSonarGroupId = json.GetInt(ByteKeyGlimpseSonarGroupId, 0);
            LastActivityDate = json.GetDateTime(ByteKeyLastActivityDate, default(System.DateTime));
            IsUninstalled = json.GetBool(ByteKeyIsUninstalled, false);
            DeviceFlags = json.GetInt(ByteKeyDeviceFlags, 0);
        }

        public void Write(IDictionary<byte, JsonObject> writer)
        {
            // The AddEntry calls chain on the builder. Each one pairs a value with the default
            // that Read uses for the same byte key.
            JsonSerializationByteBuilder json = new JsonSerializationByteBuilder(writer);
            json.AddEntry(ByteKeyUserId, UserId, 0L)
                .AddEntry(ByteKeyDivisionId, DivisionId, 0)
                .AddEntry(ByteKeyDeviceName, DeviceName, null)
                .AddEntry(ByteKeyGlimpseSonarGroupId, GlimpseSonarGroupId, 0)
                .AddEntry(ByteKeyLastActivityDate, LastActivityDate, default(System.DateTime))
                .AddEntry(ByteKeyIsUninstalled, IsUninstalled, false)
                .AddEntry(ByteKeyDeviceFlags, DeviceFlags, 0)
                ;
        }
        #region IRandomize
        /// <summary>
        /// Randomizes the specified device.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Each call gets the caller's parameters together with this field's static default
            // parameter. Key and value fields alike are replaced, so SonarDeviceKey changes as
            // well.
            UserId                      = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
            DivisionId                  = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            DeviceFlags                 = RandomizeUtility.RandomInt(parameters, RandomizeDeviceFlags);
            DeviceName                  = RandomizeUtility.RandomString(parameters, RandomizeDeviceName);
            GlimpseSonarGroupId         = RandomizeUtility.RandomInt(parameters, RandomizeGlimpseSonarGroup);
            LastActivityDate            = RandomizeUtility.RandomDateTime(parameters, RandomizeLastActivityDate);
            IsUninstalled               = RandomizeUtility.RandomBoolean(parameters, RandomizeIsUninstalled);
        }

        /// <summary>
        /// Compares all seven fields, so two records with the same SonarDeviceKey but a different
        /// name or date are unequal. DeviceName uses string ==, an ordinal comparison in which two
        /// nulls match, and DateTime == compares ticks only. A null other throws.
        /// </summary>
        public bool Equals(GlimpseSonarDeviceData other)
        {
            var result =
                   UserId == other.UserId
                && DivisionId == other.DivisionId
                && DeviceFlags == other.DeviceFlags
                && DeviceName == other.DeviceName
                && GlimpseSonarGroupId == other.GlimpseSonarGroupId
                && LastActivityDate == other.LastActivityDate
                && IsUninstalled == other.IsUninstalled
                ;
            return result;
        }
        #endregion
        #region Monitor format
        /// <summary>
        /// Gets a monitor HTML table headders
        /// </summary>
        /// <returns>The headers</returns>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            // Opens a table and its header row but leaves the table open; GetMonitorFooter
            // supplies the closing tag. The column order must match the cells in
            // GetMonitorContentPivoted.
            HtmlWriter writer = new HtmlWriter();

            writer
                .Table()
                     .Tr()
                       .Th("User-Id")
                       .Th("Device-Flags")
                       .Th("Device-Name")
                       .Th("Division-ID")
                       .Th("Glimpse-Sonar-Group-ID")
                       .Th("Is-Uninstalled")
                       .Th("Last-Activity-Date (UTC)")
                     .TrEnd()
                ;
            
            return writer.ToString();
        }

        /// <summary>
        /// Gets a monitor HTML table for a test run
        /// </summary>
        /// <returns></returns>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Emits one row with no table tags, so the output belongs between the pivoted header
            // and the footer. The cell order follows the header columns.
            writer.Tr()
                     .Td(UserId)
                     .Td(DeviceFlags)
                     .Td(DeviceName)
                     .Td(DivisionId)
                     .Td(GlimpseSonarGroupId)
                     .Td(IsUninstalled)
                     .Td(LastActivityDate)
                     .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content, which is always empty
        /// </summary>
        /// <returns></returns>
        public String GetMonitorContent(MonitorFormat format)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the monitor key/value header
        /// </summary>
        /// <returns></returns>
        public String GetMonitorHeader(MonitorFormat format)
        {
            // Delegates to the shared monitor query helper for the key/value style header, not the
            // pivoted table.
            return MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        /// <summary>
        /// Gets the monitor HTML table footer
        /// </summary>
        /// <returns></returns>
        public String GetMonitorFooter(MonitorFormat format)
        {
            // Closes the table opened by GetMonitorHeaderPivoted.
            return HtmlUtility.TableEnd();
        }
        #endregion
    }
}
