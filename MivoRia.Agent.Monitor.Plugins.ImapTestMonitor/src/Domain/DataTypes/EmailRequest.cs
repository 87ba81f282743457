/*
 * Holds the addressing, subject and plain-text body of an email and converts it into a MimeKit
 * MimeMessage. The default value, exposed as Invalid, has every field null and serves as a
 * sentinel. IsInvalid and ToString detect it through the == operator, which delegates to Equals.
 * Equals compares the strings by invariant culture and the three recipient arrays through
 * AgentComparisonUtility.ArraysEqual.
 */
using System;

using Mivoria.Hawk.Agent.Common.Utility;

using MimeKit;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
	internal struct EmailRequest
	{
		#region Fields
		public const string MimeMessageMediaSubtypePlainText = "plain";
		
		/// <summary>
		/// Never assigned, so it equals default(EmailRequest), with all six properties null.
		/// </summary>
		public static readonly EmailRequest Invalid;
		#endregion
		
		#region Properties
		public string From { get; private set; }

		public string[] To { get; private set; }

		public string[] Cc { get; private set; }

		public string[] Bcc { get; private set; }

		public string Subject { get; private set; }
		
		public string Body { get; private set; }

		public bool IsInvalid
		{
			get
			{
				return this == EmailRequest.Invalid;
			}
		}
		#endregion

		#region Constructors
		public EmailRequest(string from, string[] to, string[] cc, string[] bcc, string subject, string body) 
		{
			From = from;
			To = to;
			Cc = cc;
			Bcc = bcc;
			Subject = subject;
			Body = body;
		}
		#endregion
		
		#region Public Functions
		/// <summary>
		/// To is enumerated without a null check, so it must not be null, while From, Cc, Bcc,
		/// Subject and Body are optional and skipped when null. Each address gets its local part as
		/// the display name, so every address must contain '@' or GetUserFromEmailAddress throws
		/// ArgumentException.
		/// </summary>
		public MimeMessage ToMimeMessage()
		{
			var mimeMessage = new MimeMessage();

			if (From != null)
			{
				mimeMessage.From.Add(new MailboxAddress(GetUserFromEmailAddress(From), From));
			}

			foreach (string to in To)
			{
				mimeMessage.To.Add(new MailboxAddress(GetUserFromEmailAddress(to), to));
			}

			if (Cc != null)
			{
				foreach (string cc in Cc)
				{
					mimeMessage.Cc.Add(new MailboxAddress(GetUserFromEmailAddress(cc), cc));
				}
			}

			if (Bcc != null)
			{
				foreach (string bcc in Bcc)
				{
					mimeMessage.Bcc.Add(new MailboxAddress(GetUserFromEmailAddress(bcc), bcc));
				}
			}

			if (Subject != null)
			{
				mimeMessage.Subject = Subject;
			}

			if (Body != null)
			{
				mimeMessage.Body = new TextPart(MimeMessageMediaSubtypePlainText) { Text = Body };
			}
			
			return mimeMessage;
		}
		
		private string GetUserFromEmailAddress(string emailAddress)
		{
			// Takes the text before the first '@': for "user@host", atIndex is 4 and the result is
			// "user".
			int atIndex = emailAddress.IndexOf('@');

			if (atIndex >= 0)
			{
				return emailAddress.Substring(0, atIndex);
			}
			
			throw new ArgumentException("The given email address is not valid");
		}
		#endregion

		#region Equality Operators
		public static bool operator ==(EmailRequest r1, EmailRequest r2)
		{
			return r1.Equals(r2);
		}

		public static bool operator !=(EmailRequest r1, EmailRequest r2)
		{
			return !r1.Equals(r2);
		}
		#endregion

		#region Overrides
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != this.GetType())
			{
				return false;
			}
			
			EmailRequest emailRequest = (EmailRequest)obj;
			return string.Equals(emailRequest.From, From, StringComparison.InvariantCulture) && AgentComparisonUtility.ArraysEqual(emailRequest.To, To) && 
				AgentComparisonUtility.ArraysEqual(emailRequest.Cc, Cc) && AgentComparisonUtility.ArraysEqual(emailRequest.Bcc, Bcc) && 
				string.Equals(emailRequest.Subject, Subject, StringComparison.InvariantCulture) && string.Equals(emailRequest.Body, Body, StringComparison.InvariantCulture);
		}

		public override int GetHashCode()
		{
			// A null member contributes 0, and the six hashes are combined by XOR.
			int fromHash = From == null ? 0 : From.GetHashCode();
			int toHash = To == null ? 0 : To.GetHashCode();
			int ccHash = Cc == null ? 0 : Cc.GetHashCode();
			int bccHash = Bcc == null ? 0 : Bcc.GetHashCode();
			int subjectHash = Subject == null ? 0 : Subject.GetHashCode();
			int bodyHash = Body == null ? 0 : Body.GetHashCode();

			return fromHash ^ toHash ^ ccHash ^ bccHash ^ subjectHash ^ bodyHash;
		}

		public override string ToString()
		{
			// The sentinel check makes a default-constructed request print as a marker instead of
			// a row of null fields.
			if (this == EmailRequest.Invalid)
			{
				return "[<invalid-email-request>]";
			}

			return $"[from:{From},to:{To.ToString()},cc:{Cc?.ToString()},bcc:{Bcc?.ToString()},subject:{Subject},body:{Body}]";
		}
		#endregion
	}
}
