/*
 * Holds one outgoing email as a versioned record. It can write itself to and read itself from a
 * binary stream, fill itself with random values from a parameter dictionary, render itself as HTML
 * table rows for monitoring, and copy itself into either a System.Net.Mail MailMessage or a
 * MimeKit MimeMessage for sending. The inherited Version decides which trailing fields exist:
 * Write, Read and Randomize all use the same nested checks, so those three must change together
 * and Write and Read must keep the same field order. Failure tracking is shared state:
 * IncrementFailures bumps the count and the time, and HasTooManyFailures and IsNotSleeping read
 * them to decide whether to retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Security;
using System.Xml.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.State;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using System.Web;
using System.Linq;
using MimeKit;
using MimeKit.IO;
using MimeKit.Utils;
using System.Text;

namespace MivoRia.Common.Core.Net
{
	public class EmailMessage : BaseVersionedData, IEquatable<EmailMessage>, IRandomize
	{
		/// <summary>
		/// Version stamped on new records. Read accepts lower versions and skips the fields they
		/// lack, so raising this needs a new branch in Write, Read and Randomize.
		/// </summary>
		public const byte CurrentVersionValue = 4;
		public const string ClassName = "EmailMessage";

		public const string RandomizeBccKey = "EmailMessage.Bcc";
		public const string RandomizeBodyHtmlKey = "EmailMessage.BodyHtml";
		public const string RandomizeBodyKey = "EmailMessage.Body";
		public const string RandomizeCCKey = "EmailMessage.Cc";
		public const string RandomizeCountFailuresKey = "EmailMessage.CountFailures";
		public const string RandomizeDateCreatedUtcKey = "EmailMessage.DateCreatedUtc";
		public const string RandomizeFromKey = "EmailMessage.From";
		public const string RandomizeIsBodyHtmlKey = "EmailMessage.IsBodyHtml";
		public const string RandomizeLastFailureTimeUtcKey = "EmailMessage.LastFailureTimeUtc";
		public const string RandomizeMessageKeyKey = "EmailMessage.MessageKey";
		public const string RandomizeMessageOrderKey = "EmailMessage.MessageOrder";
		public const string RandomizePriorityKey = "EmailMessage.Priority";
		public const string RandomizeSubjectKey = "EmailMessage.Subject";
		public const string RandomizeToKey = "EmailMessage.To";
		public const string RandomizeVersionKey = "EmailMessage.Version";
		public const string RandomizeCountAttachmentsKey = "EmailMessage.CountAttachments";

		// We limit the number of addresses in the To list to something reasonable (note that not all ESPs will accept more than 500)
		public const int EmailMaxNumberOfReceipients = 500;

		// We expect an average email address to be about 24 characters (that's what we see out in the wild at the moment)
		public const int EmailAverageEmailAddressLength = 24;

		// So we limit the to list to something reasonable 
		public const int EmailMessageReceipientsMaxLength = (EmailMaxNumberOfReceipients * EmailAverageEmailAddressLength);

		/// <summary>
		/// Randomize hands each of these to RandomizeUtility together with the caller's parameter
		/// dictionary. The string ones give a length range of 8 to 24 characters in any case, with
		/// spaces.
		/// </summary>
		private static readonly RandomizeParameter RandomizeBcc = new EnglishStringRandomizeParameter(RandomizeBccKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeBody = new EnglishStringRandomizeParameter(RandomizeBodyKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeBodyHtml = new EnglishStringRandomizeParameter(RandomizeBodyHtmlKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeCC = new EnglishStringRandomizeParameter(RandomizeCCKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeCountFailures = new RandomizeParameter(RandomizeCountFailuresKey, 0, 100);
		private static readonly RandomizeParameter RandomizeDateCreatedUtc = new RandomizeParameter(RandomizeDateCreatedUtcKey, 1, 100);
		private static readonly RandomizeParameter RandomizeFrom = new EnglishStringRandomizeParameter(RandomizeFromKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeIsBodyHtml = new BooleanRandomizeParameter(RandomizeIsBodyHtmlKey);
		private static readonly RandomizeParameter RandomizeMessageKey = new RandomizeParameter(RandomizeMessageKeyKey, new string[] { null, null, null, null, null, "101", "101" });
		private static readonly RandomizeParameter RandomizeMessageOrder = new RandomizeParameter(RandomizeMessageOrderKey, 1, 1000);		
		private static readonly RandomizeParameter RandomizeLastFailureTimeUtc = new RandomizeParameter(RandomizeLastFailureTimeUtcKey, 1, 100);
		/// <summary>
		/// The candidate priorities are Normal, Low and High. Randomize reads the result as a byte
		/// and casts it back to MailPriority.
		/// </summary>
		private static readonly RandomizeParameter RandomizePriority = new RandomizeParameter(RandomizePriorityKey, (long)MailPriority.Normal, (long)MailPriority.Low, (long)MailPriority.High);
		private static readonly RandomizeParameter RandomizeSubject = new EnglishStringRandomizeParameter(RandomizeSubjectKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeTo = new EnglishStringRandomizeParameter(RandomizeToKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
		/// <summary>
		/// The candidate counts are only 0, 1 and 2, with 0 listed most often.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountAttachments = new RandomizeParameter(RandomizeCountAttachmentsKey, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2);

		/// <summary>
		/// Line breaks in a subject are cut off by the Subject setter rather than stored.
		/// </summary>
		private static readonly char[] BAD_SUBJECT_CHARACTERS = new char[] { '\n', '\r' };

		private bool _isBodyHtml;
		private DateTime _dateCreatedUtc;
		private string _bcc;
		private string _body;
		private string _bodyHtml;
		private string _cc;
		private string _from;
		private string _messageKey;
		private string _subject;
		private string _to;
		private MailPriority _priority;

		private DateTime _lastFailureTimeUtc;
		private byte _countFailures;

		/// <summary>
		/// Stays null until the first AddAttachment or a version 3 Read, so code that reads it goes
		/// through CountAttachments, which treats null as zero.
		/// </summary>
		private List<EmailMessageAttachment> _listAttachments;
		public List<EmailMessageAttachment> Attachments { get { return _listAttachments; } }

		public string Bcc
		{
			get { return _bcc; }
			// The raw value goes through EmailUtility.GetSafeAddresses before SetMember applies
			// the 12000-character cap and the lower-casing option.
			set { ConfigParameter.SetMember(ref _bcc, EmailUtility.GetSafeAddresses(value), EmailMessageReceipientsMaxLength, RandomizeBccKey, ConfigParameter.SetMemberOptions.ForceToLower); }
		}
		public string Body
		{
			get { return _body; }
			set { _body = value; }
		}
		public string BodyHtml
		{
			get { return _bodyHtml; }
			set { _bodyHtml = value; }
		}
		public string CC
		{
			get { return _cc; }
			set { ConfigParameter.SetMember(ref _cc, EmailUtility.GetSafeAddresses(value), EmailMessageReceipientsMaxLength, "EmailMessage.CC", ConfigParameter.SetMemberOptions.ForceToLower); }
		}
		/// <summary>
		/// AddAttachment stops at byte.MaxValue entries, so the count always fits in the byte cast
		/// here.
		/// </summary>
		public byte CountAttachments { get { return _listAttachments != null ? (byte)_listAttachments.Count : (byte)0; } }

		public byte CountFailures
		{
			get { return _countFailures; }
			set { _countFailures = value; }
		}
		public DateTime DateCreatedUtc { get { return _dateCreatedUtc; } }
		public string From
		{
			// Reading never yields null. When no valid sender was set, a fixed default address
			// comes back, but Write stores the raw field, so a null sender stays null in the
			// binary record.
			get { return (_from ?? "noreply@mailer.example"); }
			set
			{
				// The address is sanitized first and then validated. If it fails validation, the
				// field is cleared instead of keeping the earlier value, so the getter falls back
				// to the default address.
				string sanitized = EmailUtility.SanitizeAddress(value);

				if (EmailUtility.IsValidAddress(sanitized))
				{
					ConfigParameter.SetMember(ref _from, sanitized, 255, RandomizeFromKey, ConfigParameter.SetMemberOptions.ForceToLower);
				}
				else
				{
					_from = null;
				}
			}
		}
		public bool HasMessageKey { get { return (null != MessageKey); } }
		/// <summary>
		/// The check is strictly greater than, so a message is only cut off after one failure more
		/// than EmailUtility.MaxFailures.
		/// </summary>
		public bool HasTooManyFailures { get { return (EmailUtility.MaxFailures < _countFailures); } }
		public bool IsBodyHtml
		{
			get { return _isBodyHtml; }
			set { _isBodyHtml = value; }
		}
		public DateTime LastFailureTimeUtc
		{
			get { return _lastFailureTimeUtc; }
			set { _lastFailureTimeUtc = value; }
		}
		public string MessageKey
		{
			get { return _messageKey; }
			set { ConfigParameter.SetMember(ref _messageKey, value, 255, RandomizeMessageKeyKey, ConfigParameter.SetMemberOptions.None); }
		}
		/// <summary>
		/// Written and read only when MessageKey is non-null, so an order set without a key reads
		/// back as 0.
		/// </summary>
		public Int64 MessageOrder { get; set; }
		public MailPriority Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}
		public string Subject
		{
			get { return _subject; }
			set
			{
				// Cuts at the first CR or LF. For example, "Hello\r\nWorld" becomes "Hello", and a
				// subject that begins with a line break becomes null, not an empty string.
				string val = value;
				if (val != null)
				{
					int index = value.IndexOfAny(BAD_SUBJECT_CHARACTERS);
					if (0 < index)
					{
						val = val.Substring(0, index);
					}
					else if (0 == index)
					{
						val = null;
					}
				}
				ConfigParameter.SetMember(ref _subject, val, 1024, RandomizeSubjectKey, ConfigParameter.SetMemberOptions.None);
			}
		}
		public string To
		{
			get { return _to; }
			set { ConfigParameter.SetMember(ref _to, EmailUtility.GetSafeAddresses(value), EmailMessageReceipientsMaxLength, RandomizeToKey, ConfigParameter.SetMemberOptions.ForceToLower); }
		}

		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		// THIS IS CALLED BY THE DEQUEUEING LOGIC TO RECORD WHEN WE PICKED IT UP (AND FOR MONITORING)
		internal DateTime DequeuedTimestampUtc { get; set; }

		// CONSTRUCTORS

		public EmailMessage()
			: base()
		{
			// The creation time is taken only here. Every longer constructor chains through this
			// one, and the field has no setter, so only Read and Randomize replace it.
			_dateCreatedUtc = DateTime.UtcNow;
		}
		public EmailMessage(string from, string to, string subject, string body)
			: this(from, to, null, null, subject, body, false, null, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string subject, string body, bool isBodyHtml)
			: this(from, to, null, null, subject, body, isBodyHtml, null, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string cc, string subject, string body)
			: this(from, to, cc, null, subject, body, false, null, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string cc, string subject, string body, bool isBodyHtml)
			: this(from, to, cc, null, subject, body, isBodyHtml, null, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml)
			: this(from, to, cc, bcc, subject, body, isBodyHtml, null, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml)
			: this(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml, MailPriority.Normal)
		{
		}
		public EmailMessage(string from, string to, string cc, string bcc, string subject, string body, bool isBodyHtml, string bodyHtml, MailPriority priority)
			: this()
		{
			// The assignments go through the property setters, so the sanitizing, length limits
			// and subject trimming apply to the constructor arguments too.
			From = from;
			To = to;
			CC = cc;
			Bcc = bcc;
			Subject = subject;
			Body = body;
			_isBodyHtml = isBodyHtml;
			// A separate HTML body is kept only for a plain-text message. When isBodyHtml is true,
			// bodyHtml is dropped, because Body already holds the HTML.
			if (!_isBodyHtml)
			{
				BodyHtml = bodyHtml;
			}

			_priority = priority;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Hands the work to RandomizeUtility with this class's current version and version
			// key, so callers get parameters matched to the requested record version.
			return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
		}

		public override void Write(BinaryWriter writer)
		{
			// The base writes its own data, including Version, before these fields. Read calls
			// base.Read at the same point, so Version is known before any version check.
			base.Write(writer);

			BinaryFileUtility.WriteDateTime(writer, _dateCreatedUtc);
			writer.Write(_isBodyHtml);
			BinaryFileUtility.WriteVarString1(writer, _from);
			// The write helpers differ by suffix (1, 2 or 4) per field. Read must call the
			// matching ReadVarString variant for each field in this same order, or every later
			// field is misread.
			BinaryFileUtility.WriteVarString2(writer, _to);
			BinaryFileUtility.WriteVarString2(writer, _cc);
			BinaryFileUtility.WriteVarString2(writer, _bcc);
			BinaryFileUtility.WriteVarString2(writer, _subject);
			BinaryFileUtility.WriteVarString4(writer, _body);
			BinaryFileUtility.WriteVarString4(writer, _bodyHtml);
			writer.Write((byte)_priority);

			// Each nested check adds the fields of the next version. For example, a version 3
			// record has the failure time, the failure count and the attachment list, but no
			// message key or order.
			byte version = this.Version;
			if (1 < version)
			{
				BinaryFileUtility.WriteDateTime(writer, _lastFailureTimeUtc);
				writer.Write(_countFailures);
				if (2 < version)
				{
					BinaryFileUtility.WriteCollection1(writer, _listAttachments);
					if (3 < version)
					{
						BinaryFileUtility.WriteVarString1(writer, _messageKey);
						// The order is written only when a key exists. Read makes the same check
						// on the key it has just read, which keeps both sides in step.
						if (_messageKey != null)
						{
							writer.Write(MessageOrder);
						}
					}
				}
			}

			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			BinaryFileUtility.ReadDateTime(reader, ref _dateCreatedUtc);
			_isBodyHtml = reader.ReadBoolean();
			BinaryFileUtility.ReadVarString1(reader, ref _from);
			BinaryFileUtility.ReadVarString2(reader, ref _to);
			BinaryFileUtility.ReadVarString2(reader, ref _cc);
			BinaryFileUtility.ReadVarString2(reader, ref _bcc);
			BinaryFileUtility.ReadVarString2(reader, ref _subject);
			BinaryFileUtility.ReadVarString4(reader, ref _body);
			BinaryFileUtility.ReadVarString4(reader, ref _bodyHtml);
			_priority = (MailPriority)reader.ReadByte();

			// Version 2 adds 1 on 7-24-2012
			_lastFailureTimeUtc = DateTime.MinValue;
			_countFailures = 0;

			// Version 3 adds 1 on 9-13-2015
			_listAttachments = null;

			// Version 4 adds 2 on 1-9-2017
			_messageKey = null;
			MessageOrder = 0;

			byte version = this.Version;
			// These nested checks mirror Write exactly. Any field added there needs a matching
			// read here at the same position.
			if (1 < version)
			{
				BinaryFileUtility.ReadDateTime(reader, ref _lastFailureTimeUtc);
				_countFailures = reader.ReadByte();
				if (2 < version)
				{
					BinaryFileUtility.ReadList1(reader, ref _listAttachments);
					if (3 < version)
					{
						BinaryFileUtility.ReadVarString1(reader, ref _messageKey);
						if (_messageKey != null)
						{
							MessageOrder = reader.ReadInt64();
						}
					}
				}
			}

			// Called after every version's fields, as in Write, so reads of older and current
			// records both end in the same place.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}
		public override string GetMonitorHeader(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			// The column order here must match the cell order in GetMonitorContent, because both
			// render parts of one table.
			writer.Table().Tr()
				  .Th("Date-Created (UTC)")
				  .Th("Is-Body-HTML?")
				  .Th("From")
				  .Th("To")
				  .Th("CC")
				  .Th("BCC")
				  .Th("Subject")
				  .Th("Body")
				  .Th("Body-HTML")
				  .Th("Message-Key")
				  .Th("Message-Order")
				  .TrEnd();
			return (writer.ToString());
		}
		public override string GetMonitorContent(MonitorFormat format)
		{
			var writer = new HtmlWriter();
			writer
				.Tr()
				.Td(DateTimeUtility.GetString(_dateCreatedUtc, DateTimeUtility.Format.MMDDYYYYHHMISS))
				.Td(_isBodyHtml)
				.Td(HttpUtility.HtmlEncode(_from))
				.Td(HttpUtility.HtmlEncode(_to))
				.Td(HttpUtility.HtmlEncode(_cc) ?? "&nbsp;")
				.Td(HttpUtility.HtmlEncode(_bcc) ?? "&nbsp;")
				.Td(HttpUtility.HtmlEncode(_subject) ?? "&nbsp;")
				.Td(HttpUtility.HtmlEncode(_body) ?? "&nbsp;")
				.Td(HttpUtility.HtmlEncode(_bodyHtml) ?? "&nbsp;")
				.Td(HttpUtility.HtmlEncode(MessageKey))
				.Td(MessageOrder)
				.TrEnd();
			return (writer.ToString());
		}
		public bool Equals(EmailMessage other)
		{
			// The attachment counts are compared before any attachment, so by the time the loop
			// below indexes the other list, both lists have the same length.
			bool isEqual = (base.Equals(other) &&
				_isBodyHtml.Equals(other._isBodyHtml) &&
				_dateCreatedUtc.Equals(other._dateCreatedUtc) &&
				string.Equals(_bcc, other._bcc) &&
				string.Equals(_body, other._body) &&
				string.Equals(_bodyHtml, other._bodyHtml) &&
				string.Equals(_cc, other._cc) &&
				string.Equals(_from, other._from) &&
				string.Equals(_subject, other._subject) &&
				string.Equals(_to, other._to) &&
				_priority.Equals(other._priority) &&
				_lastFailureTimeUtc.Equals(other._lastFailureTimeUtc) &&
				_countFailures.Equals(other._countFailures) &&
				CountAttachments.Equals(other.CountAttachments) &&
				string.Equals(_messageKey, other._messageKey) &&
				MessageOrder.Equals(other.MessageOrder));
			int countAttachments = CountAttachments;
			if (isEqual && 0 < countAttachments)
			{
				// Compares attachments pair by pair in list order and stops at the first mismatch,
				// so the same attachments in a different order count as unequal.
				for (int i = 0; i < countAttachments; i++)
				{
					isEqual = _listAttachments[i].Equals(other._listAttachments[i]);
					if (!isEqual) { break; }
				}
			}

			return (isEqual);
		}
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is set first because the checks below read it to decide which newer fields
			// get random values.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_isBodyHtml = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBodyHtml);
			_dateCreatedUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeDateCreatedUtc);
			// The strings go through the property setters, so random values get the same
			// sanitizing and limits as real input. A random From that fails address validation
			// ends up null.
			Bcc = RandomizeUtility.RandomString(parameters, RandomizeBcc);
			Body = RandomizeUtility.RandomString(parameters, RandomizeBody);
			BodyHtml = RandomizeUtility.RandomString(parameters, RandomizeBodyHtml);
			CC = RandomizeUtility.RandomString(parameters, RandomizeCC);
			From = RandomizeUtility.RandomString(parameters, RandomizeFrom);
			Subject = RandomizeUtility.RandomString(parameters, RandomizeSubject);
			To = RandomizeUtility.RandomString(parameters, RandomizeTo);
			_priority = (MailPriority)RandomizeUtility.RandomByte(parameters, RandomizePriority);

			// The newer fields are reset first, so a lower random version leaves them at the
			// values a Read of that version would give.
			_lastFailureTimeUtc = DateTime.MinValue;
			_countFailures = 0;
			_listAttachments = null;
			MessageKey = null;
			MessageOrder = 0;

			byte version = this.Version;
			if (1 < version)
			{
				_lastFailureTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastFailureTimeUtc);
				_countFailures = RandomizeUtility.RandomByte(parameters, RandomizeCountFailures);
				if (2 < version)
				{
					RandomizeUtility.RandomizeList(ref _listAttachments, RandomizeUtility.RandomByte(parameters, RandomizeCountAttachments), true);
					if (3 < version)
					{
						// The key goes through the setter. The order is drawn only when a key
						// results, which matches what Write will write.
						MessageKey = RandomizeUtility.RandomString(parameters, RandomizeMessageKey);
						if (_messageKey != null)
						{
							MessageOrder = RandomizeUtility.RandomLong(parameters, RandomizeMessageOrder);
						}
					}
				}
			}
		}

		public bool IsNotTooOld(DateTime utcNow, TimeSpan spanMinMessageAgeSecToRemove)
		{
			// True while the message is younger than the span. Example: created at 10:00, now
			// 10:05, span 10 minutes; the age of 5 minutes is less than 10, so it is not too old.
			return (spanMinMessageAgeSecToRemove > (utcNow - _dateCreatedUtc));
		}
		public bool IsNotSleeping(DateTime utcNow, TimeSpan spanMinSleepSecBetweenFailures)
		{
			// DateTime.MinValue means the message has never failed, so it is ready at once.
			// Otherwise the time since the last failure must reach the span. Example: failed at
			// 10:00, span 2 minutes, now 10:01; that is 1 minute, so it is still sleeping.
			return (_lastFailureTimeUtc.Equals(DateTime.MinValue) || spanMinSleepSecBetweenFailures <= (utcNow - _lastFailureTimeUtc));
		}

		public bool AddAttachment(EmailMessageAttachment attachment)
		{
			if (null == attachment) { throw new ArgumentNullException("attachment"); }

			if (null == _listAttachments)
			{
				_listAttachments = new List<EmailMessageAttachment>();
			}

			// Holds the list below byte.MaxValue entries so that CountAttachments and the
			// serialized count stay in a byte. A false result means the attachment was not added.
			bool isAdded = (_listAttachments.Count < byte.MaxValue);
			if (isAdded)
			{
				_listAttachments.Add(attachment);
			}
			return (isAdded);
		}
		public void IncrementFailures()
		{
			// The byte count wraps to 0 on the add after 255. The time is set together with the
			// count so that IsNotSleeping measures from this failure.
			++_countFailures;
			_lastFailureTimeUtc = DateTime.UtcNow;
		}
		public void CopyTo(MailMessage msg)
		{
			msg.IsBodyHtml = _isBodyHtml;
			// Uses the From property, not the field, so a missing sender becomes the default
			// address and the MailAddress constructor gets a value.
			msg.From = new MailAddress(From);
			EmailUtility.SetSafeAddresses(_to, msg.To);
			EmailUtility.SetSafeAddresses(_cc, msg.CC);
			EmailUtility.SetSafeAddresses(_bcc, msg.Bcc);
			msg.Subject = _subject;
			msg.SubjectEncoding = Encoding.UTF8;
			msg.Body = _body;
			msg.BodyEncoding = Encoding.UTF8;
			msg.Priority = _priority;

			// Both collections are cleared first, so calling this twice on the same MailMessage
			// doesn't add a second HTML view or duplicate attachments.
			msg.AlternateViews.Clear();
			msg.Attachments.Clear();

			// An HTML alternate view is added only for a plain-text message that also has an HTML
			// body. When IsBodyHtml is true, Body is already sent as HTML.
			var isAlternateView = (!_isBodyHtml && (_bodyHtml != null));
			if (isAlternateView)
			{
				AlternateView altView = null;

				var contentType = new System.Net.Mime.ContentType("text/html");
				// The HTML is wrapped in a full document with a UTF-8 meta tag only when no
				// "<html>" tag is found, searching without regard to case.
				var wrapHtml = (-1 == _bodyHtml.IndexOf("<html>", 0, StringComparison.InvariantCultureIgnoreCase));
				if (wrapHtml)
				{
					var sb = new System.Text.StringBuilder();
					sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML>\r\n<HEAD>\r\n<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">\r\n</HEAD>\r\n<BODY>\r\n{0}</BODY>\r\n</HTML>", _bodyHtml);
					altView = AlternateView.CreateAlternateViewFromString(sb.ToString(), contentType);
				}
				else
				{
					altView = AlternateView.CreateAlternateViewFromString(_bodyHtml, contentType);
				}
				msg.AlternateViews.Add(altView);
			}

			int countAttachments = CountAttachments;
			if (0 < countAttachments)
			{
				EmailMessageAttachment messageAttachment;
				MemoryStream memoryStream;
				for (int i = 0; i < countAttachments; i++)
				{
					messageAttachment = _listAttachments[i];
					// Each attachment gets its own MemoryStream over its byte content. The
					// MailMessage attachment reads from that stream, so the stream stays open
					// after this method returns.
					memoryStream = new MemoryStream(messageAttachment.Content);
					var messageAttachmentToAdd = new System.Net.Mail.Attachment(memoryStream, messageAttachment.FileName, messageAttachment.ContentType);
					msg.Attachments.Add(messageAttachmentToAdd);
				}
			}
		}

  public void CopyTo(MimeMessage msg)
  {
   // A new Message-Id is generated on every call, so copying the same message twice gives two
   // different IDs.
   msg.MessageId = MimeUtils.GenerateMessageId();

   msg.From.Clear();
   // The From value fills both the display name and the address of the mailbox.
   msg.From.Add(new MailboxAddress(From, From));

   EmailUtility.SetSafeAddresses(_to, msg.To);
   EmailUtility.SetSafeAddresses(_cc, msg.Cc);
   EmailUtility.SetSafeAddresses(_bcc, msg.Bcc);

   msg.Subject = _subject;

   // Only High, Normal and Low are mapped. Any other value leaves msg.Priority as it was.
   switch (_priority)
   {
    case MailPriority.High: msg.Priority = MessagePriority.Urgent; break;
    case MailPriority.Normal: msg.Priority = MessagePriority.Normal; break;
    case MailPriority.Low: msg.Priority = MessagePriority.NonUrgent; break;
   }

   var bodyBuilder = new BodyBuilder();
   if (!string.IsNullOrEmpty(_body))
   {
    bodyBuilder.TextBody = _body;
   }

   // A separate HTML body comes first. If there is none and IsBodyHtml is true, Body is used, so
   // that Body then fills both the text part and the HTML part.
   var html = _bodyHtml ?? (_isBodyHtml ? _body : null);
   if (!string.IsNullOrEmpty(html))
   {
    // The wrapping rule is the same as in the MailMessage copy: a missing "<html>" tag, found
    // without regard to case, gets the UTF-8 document shell.
    var wrapHtml = (-1 == html.IndexOf("<html>", 0, StringComparison.InvariantCultureIgnoreCase));
    if (wrapHtml)
    {
     var sb = new System.Text.StringBuilder();
     sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML>\r\n<HEAD>\r\n<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">\r\n</HEAD>\r\n<BODY>\r\n{0}</BODY>\r\n</HTML>", html);
     bodyBuilder.HtmlBody = sb.ToString();
    }
    else
    {
     bodyBuilder.HtmlBody = html;
    }
   }

   var countAttachments = CountAttachments;
   if (0 < countAttachments)
   {
    for (int i = 0; i < countAttachments; i++)
    {
     var messageAttachment = _listAttachments[i];

     var contentType = messageAttachment.ContentType;
     if (!string.IsNullOrEmpty(contentType))
     {
      MimeKit.ContentType parsedContentType;
      // If the content type string can't be parsed, the attachment is added without an explicit
      // type instead of failing the whole copy.
      if (MimeKit.ContentType.TryParse(contentType, out parsedContentType))
      {
       bodyBuilder.Attachments.Add(messageAttachment.FileName, messageAttachment.Content, parsedContentType);
      }
      else
      {
       bodyBuilder.Attachments.Add(messageAttachment.FileName, messageAttachment.Content);
      }
     }
     else
     {
      bodyBuilder.Attachments.Add(messageAttachment.FileName, messageAttachment.Content);
     }
    }
   }

   // ToMessageBody builds the final MIME structure from the text, HTML and attachment parts
   // gathered above, and replaces any earlier body on msg.
   msg.Body = bodyBuilder.ToMessageBody();
  }
	}
}
