namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// For Browser/Network/Transaction tests, available values for the "Wait for No activity" setting.
    /// </summary>
    public enum AvailableWaitForNoActivity : short
    {
        /// <summary>
        /// Values rise in steps of 500 from 0 to 5000. The short backing type caps any added value
        /// at 32767.
        /// </summary>
        Zero = 0,

        FiveHundred = 500,

        OneThousand = 1000,

        FifteenHundred = 1500,

        TwoThousand = 2000,

        TwentyFiveHundred = 2500,

        ThreeThousand = 3000,

        ThirtyFiveHundred = 3500,

        FourThousand = 4000,

        FortyFiveHundred = 4500,

        FiveThousand = 5000
    }
}
