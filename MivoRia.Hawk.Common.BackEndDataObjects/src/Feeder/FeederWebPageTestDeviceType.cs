/*
 * Holds one web page test device type as a serializable, versioned record, filled either from a
 * WptDeviceType database row or from an Id alone. The feeder job in the next file builds these
 * from query results and from deleted-id lists, and finds them by Id through Key or by Name. The
 * binary form writes the base data before a BSON body and must be read back in that same order,
 * while the JSON form goes through SerializationLinker. The static anchor helpers are named in
 * CPMember attributes so monitor pages can turn stored ids into anchors for related feeder jobs.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestDeviceType : BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederWebPageTestDeviceType>, IRandomize, IName, IKey, IIsActive
    {
        #region Fields

        private const string ClassName = "FeederWebPageTestDeviceType";
        /// <summary>
        /// Written into feed file headers by the job's CreateHeader and used as the base version in
        /// GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// Key under which RandomizeUtility tracks the version of this type's randomize parameters.
        /// </summary>
        public const string RandomizeVersionKey = "FeederWebPageTestDeviceType.Version";

        #endregion

        #region Properties

        [CPMember(RndMinValue = 1)]
        [DataMember]
        public int Id { get; set; }

        [CPMember(MonitorDisplayOverride = nameof(GetDivisionAnchorFromId))]
        [DataMember]
        public int? DivisionId { get; set; }

        [CPMember(RndHasValuePercentage = 100)]
        [DataMember]
        public string Name { get; set; }

        [CPMember(MonitorDisplayOverride = nameof(GetBrowserTypeAnchorFromId))]
        [DataMember]
        public short BrowserTypeId { get; set; }

        [CPMember(MonitorDisplayOverride = nameof(GetConnectionTypeAnchorFromId))]
        [DataMember]
        public short ConnectionTypeId { get; set; }

        [CPMember]
        [DataMember]
        public short? ScreenResWidth { get; set; }

        [CPMember]
        [DataMember]
        public short? ScreenResHeight { get; set; }

        [CPMember]
        [DataMember]
        public float? PixelRatio { get; set; }

        [CPMember]
        [DataMember]
        public string UserAgent { get; set; }

        [CPMember]
        [DataMember]
        public float? ThrottleCpu { get; set; }

        [CPMember(MonitorDisplayOverride = nameof(GetPlatformTypeAnchorFromId))]
        [DataMember]
        public short PlatformTypeId { get; set; }

        [CPMember]
        [DataMember]
        public bool IsEmulated { get; set; }

        [CPMember]
        [DataMember]
        public DateTime ChangeDate { get; set; }

        [CPMember]
        [DataMember]
        public bool IsActive { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 19;

        /// <summary>
        /// Exposes Id as the IKey value, so callers receive a boxed int.
        /// </summary>
        public object Key => Id;
        #endregion

        #region Constructors

        public FeederWebPageTestDeviceType()
        {
        }

        /// <summary>
        /// Copies a database row field by field. A row counts as active only when its StatusTypeId
        /// is 0, so any other status gives IsActive false. Delta feeds pass rows of every status
        /// here, while full feeds pass only status 0 rows.
        /// </summary>
        public FeederWebPageTestDeviceType(WptDeviceType deviceType)
        {
            Id = deviceType.Id;
            ChangeDate = deviceType.CreateDate;
            DivisionId = deviceType.DivisionId;
            Name = deviceType.Name;
            BrowserTypeId = deviceType.BrowserTypeId;
            ConnectionTypeId = deviceType.ConnectionTypeId;
            ScreenResWidth = deviceType.ScreenResWidth;
            ScreenResHeight = deviceType.ScreenResHeight;
            // The nullable source values are cast to float?, the type this record stores.
            PixelRatio = (float?)deviceType.PixelRatio;
            ThrottleCpu = (float?)deviceType.ThrottleCpu;
            UserAgent = deviceType.UserAgent;
            IsEmulated = deviceType.IsEmulated;
            PlatformTypeId = deviceType.PlatformTypeId;
            IsActive = deviceType.StatusTypeId == 0;
            ChangeDate = deviceType.ChangeDate;
        }

        /// <summary>
        /// Builds a stub with only Id set. The job adds these for device types the change log
        /// reports as deleted. Because Name stays null, such a stub fails IsDataValid.
        /// </summary>
        public FeederWebPageTestDeviceType(int id) : this()
        {
            Id = id;
        }


        #endregion

        /// <summary>
        /// Delegates to RandomizeUtility with the current version as the base version and
        /// RandomizeVersionKey as the lookup key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            const byte baseVersion = CurrentVersionValue;
            return RandomizeUtility.GetVersionParameters(version, parameters, baseVersion, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns null when the device type has no division, so no anchor is built. Otherwise it
        /// widens the id to long for the division job's anchor lookup.
        /// </summary>
        public static string GetDivisionAnchorFromId(int? value)
        {
            if (!value.HasValue)
            {
                return null;
            }
            return MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, (long) value.Value, null);
        }
        
        public static string GetBrowserTypeAnchorFromId(short value)
        {
            return MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestBrowserTypeJob.Instance, (long) value, null);
        }

        public static string GetConnectionTypeAnchorFromId(short value)
        {
            return MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestConnectionTypeJob.Instance, (long) value, null);
        }

        /// <summary>
        /// Unlike the other helpers, this returns no anchor, only the enum member name. A value
        /// with no matching member prints as its number, so 99 gives "99".
        /// </summary>
        public static string GetPlatformTypeAnchorFromId(short value)
        {
            return ((AvailableWptDevicePlatformType)value).ToString();
        }

        #region Base Overrides

        /// <summary>
        /// Calls base first so the version data comes before the BSON body. Read below must consume
        /// the two parts in this same order.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true, 4);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederWebPageTestDeviceType>.SerializeJson(this, writer, null);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // The this reference of a class instance cannot be passed by ref, so a local copy
            // carries the reference into DeserializeJson.
            var thisThis = this;
            SerializationLinker<FeederWebPageTestDeviceType>.DeserializeJson(reader, ref thisThis);
        }


        /// <summary>
        /// Compares the members through ObjectUtility.AutoMemberEquals rather than by reference
        /// identity.
        /// </summary>
        public bool Equals(FeederWebPageTestDeviceType other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Requires a positive Id and a non-empty Name. For example, the Id-only stub from the int
        /// constructor fails because its Name is null.
        /// </summary>
        public bool IsDataValid()
        {
            return Id > 0 && !string.IsNullOrEmpty(Name);
        }

        #endregion

    }
}
