using System;

// NOTE: Disable the 'The type 'MivoRia.Common.Core.MyClass' conflicts with the imported type 'MivoRia.Common.Core.MyClass' warning.
#pragma warning disable 436

namespace MivoRia.Common.Core.Net
{
	/// <summary>
	/// This class contains arguments used by the 'EmailJob.OnBeforeSend()' and 'EmailJob.OnAfterSend'.
	/// </summary>
	public class EmailEventArgs : EventArgs
	{
		/// <summary>
		/// Setting this in OnBeforeSend stops the send and skips OnAfterSend.
		/// </summary>
		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		/// <summary>
		/// Picks the host for the next send attempt; the retry after a host switch flips it.
		/// </summary>
		public bool UseSecondary
		{
			get { return _isSecondary; }
			set { _isSecondary = value; }
		}

		/// <summary>
		/// The 'EmailMessage' either to be sent (in OnBeforeSend()) or already-sent (in OnAfterSend()).
		/// </summary>
		public EmailMessage Message
		{
			get { return _msg; }
		}

		/// <summary>
		/// This indicates whether or not sending the 'Message' succeeded.
		/// </summary>
		public bool Success
		{
			get { return _success; }
			set { _success = value; }
		}

		#region Constructors

		internal EmailEventArgs(EmailMessage msg)
			: this(msg, false)
		{
		}

		internal EmailEventArgs(EmailMessage msg, bool isSecondary)
		{
			_msg = msg;
			_isSecondary = isSecondary;
		}

		#endregion

		#region Private Fields

		private EmailMessage _msg;

		// NOTE: Assume 'true' so that this should be set to 'false' if any problems occur.
		private bool _success = true;
		private bool _isSecondary;
		private bool _cancel;
		#endregion Private Fields

	}
}

#pragma warning restore 436
