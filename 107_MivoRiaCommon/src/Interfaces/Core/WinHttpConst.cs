/*
 * Bounds for two error-code bands; 12001 and 12186 are exactly the lowest and highest values in
 * the WinHttp region of WinHttpErrorCode.
 */
namespace MivoRia.Common.Interfaces.Core
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa383153(v=vs.85).aspx

    public static class WinHttpConst
    {
        // Standard WinHttp Errors.

        public const int WinHttpMinError = 12001;
        public const int WinHttpMaxError = 12186;

        // Other Errors.

        public const int OtherMinError = 50001;
        public const int OtherMaxError = 50113;
    }
}
