namespace MivoRia.Agent.Monitor.Sdk.DataTypes
{
  /// <summary>
  /// HTTP protocol choices: the test setting (Auto, H10, H11, H2), the versions reported by a
  /// response status line (Http1/2/3), the transport a request went over, and the curl request
  /// choices of the single-object monitor.
  /// </summary>
  public enum HttpProtocolVersion
  {
    Auto,
    H10,
    H11,
    H2,
    Http1,
    Http2,
    Http3,
    OverHttp,
    OverHttps,
    OverUdp,
    Http2OverCleartext,
    // The SNO plug-in's (070) newer names of the four above: its policy yields the Over* values and its libcurl
    // table is keyed by these.
    TLSv1_2 = OverHttp,
    TLSv1_3 = OverHttps,
    HTTP2 = Http2OverCleartext,
    HTTP3 = OverUdp,
    HTTP3_ONLY = 15,
    // The Hawk synthetic library's (009) names of the reported versions.
    HTTP_1_1 = Http1,
    Version11 = Http1,
    HTTP_2 = Http2,
    Version20 = Http2,
    Version30 = Http3
  }
}
