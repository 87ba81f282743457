namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum ScheduleSlippage
    {
        /// <summary>
        /// None (0) is the default. According to the member comments, only ResponseRetry and OK
        /// describe results stored in the database, while a plain Response is not kept.
        /// </summary>
        None = 0,

        /// <summary>
        /// Krypn has not requested a Feo to run this
        /// schedule time.
        /// </summary>
        Request = 1,

        /// <summary>
        /// Feo responded, but this result is not stored in the database.
        /// </summary>
        Response = 2,

        /// <summary>
        /// Feo responded, a retry was required, this result is the important result.
        /// This result is stored in the database.
        /// </summary>
        ResponseRetry = 3,

        /// <summary>
        /// Feo responded, but the result wasn't received within a timeout period.
        /// This attribute is applied before the Feo asks to be reset or asks
        /// another Feo to produce the result.
        /// </summary>
        ResponseRecovered = 4,

        /// <summary>
        /// The scheduled test was performed and a non-retry response was stored.
        /// </summary>
        OK = 5
    }
}
