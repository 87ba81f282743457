namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Keys (names) of the node's time-interval metrics; a metric name is a prefix plus the key's name.
    /// </summary>
    public enum AvailableSyntheticNodeTimeIntervalKey : byte
    {
        None = 0,
        Results,
        Schedule,
        ScheduleServer,
        MainWinHttp,
        ApiRealTimeSummary,
        AddOnTestExpiration,
        Time,
        TestTime,
        RoundTripTime,
        WirePing,
        Urls,
        UrlErrors,
        UrlErrorCount,
        Domains,
        ObjectSize,
        TotalBytesDownloaded,
        TriggerValue,
        InsightTriggersByObjectId,
        PrimaryErrorCodesByObjectId,
        SecondaryErrorCodesByUrlIndex,
        OperationCodeEmulatedObject,
        OperationCodeEmulatedOverall,
        CodeObjectLiveSynthetic,
        UsaEast,
        UsaWest,
        Australia,
    }
}
