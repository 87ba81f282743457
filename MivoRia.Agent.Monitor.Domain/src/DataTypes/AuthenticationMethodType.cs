namespace MivoRia.Agent.Monitor.Domain.DataTypes;

/// <summary>
/// The authentication method type.
/// </summary>
public enum AuthenticationMethodType {
	/// <summary>
	/// No Authentication
	/// </summary>
	None,

	/// <summary>
	/// Basic Authentication.
	/// </summary>
	Basic,

	/// <summary>
	/// Digest Authentication.
	/// </summary>
	Digest,

	/// <summary>
	/// Windows New Technology LANMAN Authentication
	/// </summary>
	Ntlm,

	/// <summary>
	/// Username and Password Plaintext
	/// </summary>
	Plain,

	/// <summary>
	/// Username and Password Authentication
	/// </summary>
	Login,

	/// <summary>
	/// Challenge-Response for Internet Message Access Protocol (IMAP)
	/// </summary>
	Cram_MD5,

	/// <summary>
	/// HTTP Authentication header with SPNEGO Authentication Method.
	/// </summary>
	Negotiate,

	// The names the SMTP plug-in (101) uses; its policy maps the test's authentication scheme onto them.
	NoAuthentication,
	Kerberos,
	IWA,
	WindowsAnonymous,
	TmgForms,
	CramMD5,
}
