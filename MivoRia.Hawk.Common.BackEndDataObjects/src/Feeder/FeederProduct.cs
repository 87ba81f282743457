using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A product of the product table: the top of a division's test tree, whose settings the
    /// folders and tests below inherit. An entry made from an id alone marks a deleted product.
    /// </summary>
    public class FeederProduct : BaseFeederTestSettings
    {
        public const byte CurrentVersionValue = 1;

        public long SettingsBitFlags { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// These read SettingsBitFlags on every call; only SettingsBitFlags itself is stored and
        /// serialized.
        /// </summary>
        public bool IsDataWebhookEnabled => HasFeature(AvailableProductFeatures.TestDataWebhookEnabled);
        public bool IsFilmstripDisabled => HasFeature(AvailableProductFeatures.DisableCaptureSnapshotFilmStrip);
        public bool IsFinalSnapshotDisabled => HasFeature(AvailableProductFeatures.DisableCaptureSnapshotFinal);
        public bool IsCaptureHeadersDisabled => HasFeature(AvailableProductFeatures.DisableCaptureHeaders);
        public bool IsCaptureResponseContentDisabled => HasFeature(AvailableProductFeatures.DisableCaptureResponseContent);

        public FeederProduct() { }

        public FeederProduct(int id) { Id = id; }

        public FeederProduct(EF.Product row)
        {
            Id = row.Id;
            DivisionId = row.DivisionId;
            Name = row.Name;
            IsActive = row.StatusTypeId == 0; // active is 0: the rows FeederProductJob's full feed selects (the schedule server runs only active products)
            ChangeDate = row.ChangeDate;
            TestScheduleId = row.TestScheduleId ?? 0;
            MaintenanceScheduleId = row.MaintenanceScheduleId ?? 0;
            AlertGroupId = row.AlertGroupId ?? 0;
            DataWebhookPushApiEndpointId = row.DataWebhookPushApiEndpointId ?? 0;
            AuthenticationMethodTypeId = row.AuthenticationMethodTypeId;
            AuthenticationUserName = row.AuthenticationUserName;
            AuthenticationPassword = row.AuthenticationPassword;
            AuthenticationPasswordKey = row.AuthenticationPasswordKey;
            SettingsBitFlags = row.SettingsBitFlags;
            SetRunSettings(row.RoundRobinAmount, row.RoundRobinTypeId, row.CrossLevelTestBitFlags, row.RunMinuteBitFlags, row.SyntheticNetworkTypeId);
        }

        /// <summary>
        /// True when any bit of the feature is set: flags 0b0110 with a feature of 0b0100 give
        /// 0b0100, so true. For a multi-bit feature one matching bit is enough.
        /// </summary>
        public bool HasFeature(AvailableProductFeatures feature) => 0 != (SettingsBitFlags & (long)feature);

        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            // Written after the base fields; Read must take them back in the same order.
            writer.Write(SettingsBitFlags);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            SettingsBitFlags = reader.ReadInt64();
        }
    }
}
