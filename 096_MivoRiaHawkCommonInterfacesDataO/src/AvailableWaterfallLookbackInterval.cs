namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available lookback intervals for waterfall templates.
    /// </summary>
    public enum AvailableWaterfallLookbackInterval
    {
        /// <summary>
        /// Hour is 0, so an unset value reads as Hour.
        /// </summary>
        Hour = 0,

        Day = 1
    }
}
