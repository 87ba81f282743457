namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Byte keys of the synthetic-test JSON byte dictionary: the same keys ReadForSyntheticNodeTest
    /// (FeederAlertGroupItem.SyntheticNodeTestRead.cs) reads, for WriteForSyntheticNodeTest to write.
    /// </summary>
    public partial class FeederAlertGroupItem
    {
        /// <summary>
        /// These byte values are the keys of the written dictionary. WriteForSyntheticNodeTest and
        /// ReadForSyntheticNodeTest must agree on them, so each value must stay unique and must
        /// never be reassigned once data has been written with it.
        /// </summary>
        private const byte JsonKeyAlertGroupIdB = 1;
        private const byte JsonKeyAlertGroupItemBitFlagsB = 3;
        private const byte JsonKeyAlertSubtypeIdOldB = 4;
        private const byte JsonKeyAlertTriggerLevelIdB = 5;
        private const byte JsonKeyAlertTriggerTypeIdB = 6;
        private const byte JsonKeyAlertTypeIdB = 7;
        private const byte JsonKeyAssociatedObjectIdB = 8;
        private const byte JsonKeyChangeDateB = 9;
        private const byte JsonKeyDataTypeIdB = 10;
        private const byte JsonKeyDataTypeModifierB = 11;
        private const byte JsonKeyDnsNameFilterB = 13;
        private const byte JsonKeyDnsRecordTypeIdB = 14;
        private const byte JsonKeyDnsTtlB = 15;
        private const byte JsonKeyEndpointNotificationTypeIdB = 16;
        private const byte JsonKeyFilterTypeB = 17;
        private const byte JsonKeyFilterTypeValueB = 18;
        private const byte JsonKeyHistoricalReportTimeIntervalCountB = 19;
        private const byte JsonKeyIdB = 20;
        /// <summary>
        /// A key cast from a JsonSizeV constant moves whenever that constant changes. Such a change
        /// must not let it collide with any other key here.
        /// </summary>
        private const byte JsonKeyIsActiveB = (byte)JsonSizeV1;
        private const byte JsonKeyListNotificationGroupIdsB = (byte)JsonSizeV2;
        private const byte JsonKeyMetricTypeIdB = 24;
        private const byte JsonKeyMonitorTypeBitFlagsB = (byte)JsonSizeV3;
        private const byte JsonKeyNodeThresholdTypeIdB = 26;
        private const byte JsonKeyNotificationTypeIdB = (byte)JsonSizeV6;
        private const byte JsonKeyReminderFreqMinutesCriticalB = (byte)JsonSizeV7;
        private const byte JsonKeyReminderFreqMinutesWarningB = (byte)JsonSizeV8;
        private const byte JsonKeyReportPriorityIdB = 30;
        private const byte JsonKeyReportTypeIdB = 31;
        private const byte JsonKeySyntheticErrorTypeBitFlagsB = 33;
        private const byte JsonKeyThresholdB = (byte)JsonSizeV12;
        private const byte JsonKeyThresholdPercentageB = 35;
        private const byte JsonKeyThresholdReportTimeIntervalCountB = (byte)JsonSizeV15;
        private const byte JsonKeyThresholdUsesOrOperatorB = (byte)JsonSizeV16;
        private const byte JsonKeyTriggerConsecutiveRunsB = (byte)JsonSizeV19;
        private const byte JsonKeyTriggerOperatorTypeIdB = (byte)JsonSizeV20;
        private const byte JsonKeyTriggerRangeEndB = (byte)JsonSizeV22;
        private const byte JsonKeyTriggerRangeStartB = 41;
        private const byte JsonKeyTriggerRegexMatchB = 42;
        private const byte JsonKeyDnsRecordTypeBitFlagsB = 43;
        /// <summary>
        /// AlertSubtypeId and AlertSubtypeIdOld have separate keys, so both can appear in one
        /// dictionary.
        /// </summary>
        private const byte JsonKeyAlertSubtypeIdB = (byte)JsonSizeV24;
    }
}
