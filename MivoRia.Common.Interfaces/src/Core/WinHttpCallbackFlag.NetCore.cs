namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Each member except the ones after CloseConnection covers a pair of WinHttpCallbackStatus
    /// bits. For example, ResolveName 0x3 = ResolvingName 0x1 | NameResolved 0x2.
    /// </summary>
    public enum WinHttpCallbackFlag : uint
    {
        ResolveName = 0x00000003, // status is required, info is optional

        ConnectToServer = 0x0000000c, // status is required, info is optional

        SendRequest = 0x00000030, // status is required, info is optional

        ReceiveResponse = 0x000000c0, // status is required, info is optional

        /// <summary>
        /// 0x300 = ClosingConnection 0x100 | ConnectionClosed 0x200.
        /// </summary>
        CloseConnection = 0x00000300, // status is NULL, info is NULL

        /// <summary>
        /// 0xC00 = HandleCreated 0x400 | HandleClosing 0x800.
        /// </summary>
        Handles = 0x00000C00, // status is required, info is optional

        DetectingProxy = 0x00001000, // status is required, info is optional

        Redirect = 0x00004000, // status is required, info is required

        IntermediateResponse = 0x00008000, // status is required, info is optional

        SecureFailure = 0x00010000, // status is required, info is required

        SendRequestComplete = 0x00400000, // status is required, info is required

        HeadersAvailable = 0x00020000, // status is required, information is required

        DataAvailable = 0x00040000, // status is required, information is required

        ReadComplete = 0x00080000, // status is required, information is required

        WriteComplete = 0x00100000, // status is required, information is required

        RequestError = 0x00200000, // status is required, information is required

        /// <summary>
        /// Covers only the completion notifications, from 0x20000 through 0x400000, and leaves out
        /// the progress pairs above.
        /// </summary>
        AllCompletions = SendRequestComplete | HeadersAvailable | DataAvailable | ReadComplete | WriteComplete | RequestError,

        /// <summary>
        /// All 32 bits are set, so every current and future notification is subscribed; this only
        /// fits because the enum is based on uint.
        /// </summary>
        AllNotifications = 0xFFFFFFFF
    }
}
