using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A test folder of the test_folder table: below a product or another folder (ParentId); for
    /// each group of settings it says whether it takes its parent's or its own.
    /// </summary>
    public class FeederTestFolder : BaseFeederTestSettings
    {
        public const byte CurrentVersionValue = 1;

        public int ProductId { get; set; }
        public int ParentId { get; set; }
        public byte UtilizeAdvancedSettingTypeId { get; set; }
        public byte UtilizeRequestSettingTypeId { get; set; }
        public byte UtilizeScheduleSettingTypeId { get; set; }
        public byte UtilizeAlertSettingTypeId { get; set; }
        public byte UtilizeCustomTestDataSettingTypeId { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Each value is tested on its own: a type id that matches neither SameAsParent nor
        /// SpecificSetting leaves both the Parent and the Specific flag false. Advanced settings
        /// have no Specific check here.
        /// </summary>
        public bool UtilizeAdvancedSettingParent => UtilizeAdvancedSettingTypeId == (byte)AvailableUtilizeParentSettingType.SameAsParent;
        public bool UtilizeRequestSettingParent => UtilizeRequestSettingTypeId == (byte)AvailableUtilizeParentSettingType.SameAsParent;
        public override bool UtilizeRequestSettingSpecific => UtilizeRequestSettingTypeId == (byte)AvailableUtilizeParentSettingType.SpecificSetting;
        public bool UtilizeScheduleSettingParent => UtilizeScheduleSettingTypeId == (byte)AvailableUtilizeParentSettingType.SameAsParent;
        public override bool UtilizeScheduleSettingSpecific => UtilizeScheduleSettingTypeId == (byte)AvailableUtilizeParentSettingType.SpecificSetting;
        public bool UtilizeCustomTestDataSettingParent => UtilizeCustomTestDataSettingTypeId == (byte)AvailableUtilizeParentSettingType.SameAsParent;
        public override bool UtilizeCustomTestDataSettingSpecific => UtilizeCustomTestDataSettingTypeId == (byte)AvailableUtilizeParentSettingType.SpecificSetting;
        /// <summary>
        /// The alert group uses a different enum, AvailableUtilizeSettingType, with a separate
        /// ParentAndSpecific value; testing Parent alone does not cover it.
        /// </summary>
        public bool UtilizeAlertSettingParent => UtilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.Parent;
        public bool UtilizeAlertSettingParentAndSpecific => UtilizeAlertSettingTypeId == (byte)AvailableUtilizeSettingType.ParentAndSpecific;

        public FeederTestFolder() { }

        public FeederTestFolder(int id) { Id = id; }

        public FeederTestFolder(EF.TestFolder row)
        {
            Id = row.Id;
            DivisionId = row.DivisionId;
            ProductId = row.ProductId;
            // A null ParentId is fed as 0, so 0 is the value to test for a folder without a parent
            // folder.
            ParentId = row.ParentId ?? 0;
            Name = row.Name;
            // Only Live status counts as active.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            ChangeDate = row.ChangeDate;
            TestScheduleId = row.TestScheduleId ?? 0;
            MaintenanceScheduleId = row.MaintenanceScheduleId ?? 0;
            AlertGroupId = row.AlertGroupId ?? 0;
            DataWebhookPushApiEndpointId = row.DataWebhookPushApiEndpointId ?? 0;
            AuthenticationMethodTypeId = row.AuthenticationMethodTypeId ?? 0;
            AuthenticationUserName = row.AuthenticationUserName;
            AuthenticationPassword = row.AuthenticationPassword;
            AuthenticationPasswordKey = row.AuthenticationPasswordKey;
            UtilizeAdvancedSettingTypeId = row.UtilizeAdvancedSettingTypeId;
            UtilizeRequestSettingTypeId = row.UtilizeRequestSettingTypeId;
            UtilizeScheduleSettingTypeId = row.UtilizeScheduleSettingTypeId;
            UtilizeAlertSettingTypeId = row.UtilizeAlertSettingTypeId;
            UtilizeCustomTestDataSettingTypeId = row.UtilizeCustomTestDataSettingTypeId;
            SetRunSettings(row.RoundRobinAmount, row.RoundRobinTypeId, row.CrossLevelTestBitFlags, row.RunMinuteBitFlags, row.SyntheticNetworkTypeId);
        }

        /// <summary>
        /// Folder fields follow the base fields; Read must take ProductId, ParentId and the five
        /// type bytes back in this same order.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(ProductId);
            writer.Write(ParentId);
            writer.Write(UtilizeAdvancedSettingTypeId);
            writer.Write(UtilizeRequestSettingTypeId);
            writer.Write(UtilizeScheduleSettingTypeId);
            writer.Write(UtilizeAlertSettingTypeId);
            writer.Write(UtilizeCustomTestDataSettingTypeId);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            ProductId = reader.ReadInt32();
            ParentId = reader.ReadInt32();
            UtilizeAdvancedSettingTypeId = reader.ReadByte();
            UtilizeRequestSettingTypeId = reader.ReadByte();
            UtilizeScheduleSettingTypeId = reader.ReadByte();
            UtilizeAlertSettingTypeId = reader.ReadByte();
            UtilizeCustomTestDataSettingTypeId = reader.ReadByte();
        }
    }
}
