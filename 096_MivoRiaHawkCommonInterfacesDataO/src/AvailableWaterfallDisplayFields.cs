/*
 * Identifies the columns a waterfall template can display. The regions group them by connection
 * and by request/response, but the numbers ignore that grouping and use each value from 1 to 30
 * exactly once.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Available fields for the WaterfallTemplateDisplayFields field. 
    /// </summary>
    public enum AvailableWaterfallDisplayFields
    {
        /// <summary>
        /// None is 0 and sits outside both regions.
        /// </summary>
        None = 0,

        #region Connection fields

        IPAddress = 2,

        Connection = 5,

        Connect = 15,

        Dns = 14,

        Blocked = 13,

        Throughput = 12,

        ConnectionId = 25,

        #endregion Connection fields

        #region Request/Response fields

        FileSize = 7,

        HeaderSize = 6,

        ContentType = 4,

        ResponseCode = 3,

        Send = 16,

        Wait = 17,

        Load = 18,

        TimeToFirstByte = 19,

        Response = 20,

        RequestCookieCount = 8,

        RequestCookieSize = 9,

        ResponseCookieCount = 10,

        ResponseCookieSize = 11,

        /// <summary>
        /// Host is 1 although it is listed late, so a member's place in the source says nothing
        /// about its value.
        /// </summary>
        Host = 1,

        Start = 21,

        End = 22,

        TimeLine = 23,

        Ssl = 24,

        Referer = 26,

        Zones = 27,

        Protocol = 28,

        ContentEncoding = 29,

        HTTPMethod = 30

        #endregion Request/Response fields
    }
}
