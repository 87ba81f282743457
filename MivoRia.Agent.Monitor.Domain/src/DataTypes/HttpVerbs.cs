namespace MivoRia.Agent.Monitor.Domain.DataTypes;

/// <summary>
/// HTTP Verbs for HTTP/S requests.
/// </summary>
public enum HttpVerbs {
	/// <summary>
	/// Get HTTP Verb.
	/// </summary>
	Get = 0,

	/// <summary>
	/// Put HTTP Verb.
	/// </summary>
	Put = 1,

	/// <summary>
	/// Post HTTP Verb.
	/// </summary>
	Post = 2,

	/// <summary>
	/// Delete HTTP Verb.
	/// </summary>
	Delete = 3,

	/// <summary>
	/// Head HTTP Verb.
	/// </summary>
	Head = 4,

	/// <summary>
	/// Options HTTP Verb.
	/// </summary>
	Options = 5,

	/// <summary>
	/// Patch HTTP Verb.
	/// </summary>
	Patch = 6,
}
