namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Constant values used in WinHTTP API.
    /// </summary>
    public static class WinHttpConst
    {
        /// <summary>
        /// Native WinHTTP errors are expected between these two bounds, inclusive. For example,
        /// 12002 (timeout) falls inside.
        /// </summary>
        public const int WinHttpMinError = 12001;
        public const int WinHttpMaxError = 12186;
        /// <summary>
        /// The monitor's own codes start at 50001; WinHttpErrorCode.OtherBase is defined as this
        /// value minus one, so the first Other code equals OtherMinError.
        /// </summary>
        public const int OtherMinError = 50001;
        public const int OtherMaxError = 50113;
    }
}
