/*
 * MQTT error codes stored in a byte. OtherAddressFailure and Unknown copy their values from
 * AvailableNtpErrorCode, 58 and 255, so those two codes match across both enums.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableMqttErrorCode : byte {
        None = 0,
        DnsFailure = 1,
        ConnectionFailure = 2,
        PublishFailure = 3,
        SubscribeFailure = 4,
        Timeout = 5,
        TransactionNoSteps = 11,
        TransactionInvalidUrl = 12,
        TransactionTooManySteps = 13,
        TransactionVerbFailure = 14,
        OtherContentCompareRegexFailure = 53,
        OtherAddressFailure = (byte)AvailableNtpErrorCode.OtherAddressFailure,
        Unknown = (byte)AvailableNtpErrorCode.Unknown,
    }
}
