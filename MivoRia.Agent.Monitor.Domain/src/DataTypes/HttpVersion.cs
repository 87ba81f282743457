namespace MivoRia.Agent.Monitor.Domain.DataTypes;

/// <summary>
/// Http protocol version.
/// </summary>
public enum HttpVersion {

	/// <summary>
	/// None is the default value of this enum, so an unset field reads as None rather than any real
	/// protocol version.
	/// </summary>
	None = 0,

	/// <summary>
	/// HTTP/1.0
	/// </summary>
	Http1_0,

	/// <summary>
	/// HTTP/1.1
	/// </summary>
	Http1_1,

	/// <summary>
	/// HTTP/2.0
	/// </summary>
	Http2_0,

	/// <summary>
	/// HTTP/2.0 + Transport Layer Security (TLS)
	/// </summary>
	Http2_Tls,

	/// <summary>
	/// HTTP/2.0 Over Clear Text (HTTP/2.0 + Prior Knowledge)
	/// </summary>
	Http2_PriorKnowledge,
}
