using System;

namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// Which part of a recorded request <c>IWebDriverSession.GetRequestData</c> extracts. The plural
  /// names used by the WebDriver commands stand for the same parts as the singular ones.
  /// </summary>
  public enum RequestDataType
  {
    RequestHeader,
    RequestUrl,
    ResponseContent,
    ResponseHeader,

    RequestHeaders = RequestHeader,
    Url = RequestUrl,
    ResponseBody = ResponseContent,
    ResponseHeaders = ResponseHeader
  }

  /// <summary>
  /// Selects the requests <c>GetRequestData</c> looks at: the main request by default, the child
  /// requests with <see cref="IsChildRequest"/>, latest first with <see cref="IsReverse"/>.
  /// </summary>
  [Flags]
  public enum RequestDataFlags
  {
    Default = 0,
    IsChildRequest = 1,
    IsReverse = 2,

    IncludeChildRequests = IsChildRequest,
    ApplyReverseMatching = IsReverse
  }
}
