namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
	/// <summary>
	/// Enumeration of IMAP namespaces.
	/// <para>For personal mailboxes, namespace param should be "". Ex: GET.NAMESPACE ""</para>
	/// <para>For public and shared mailboxes, namespace should be specified explicitly (if not determined from personal namespace).
	/// Ex: GET.FOLDERS "#MailServicesTestUser" or "GET.FOLDERS "#Shared/MailServicesTestUser"</para>
	/// </summary>
	public enum ImapNameSpace
	{
		/// <summary>
		/// Personal mailbox namespace(s) are users' private, personal mailboxes. 
		/// Namespace is top-level namespaces appropriate for the current user.
		/// </summary>
		PersonalNameSpaces,
		/// <summary>
		/// Public and shared namespaces are for shared mailboxes.
		/// Namespace is top-level namespaces available for use as shared.
		/// </summary>
		SharedNameSpaces,
		/// <summary>
		/// Other type(s) are other public namespace users for the current user.
		/// </summary>
		OtherNameSpaces
	}
}
