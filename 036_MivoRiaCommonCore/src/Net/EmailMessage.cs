/*
 * Holds one outgoing email as a versioned record that can be written to and read back from a
 * binary stream, compared field by field, filled with random test data, and copied into either a
 * System.Net.Mail MailMessage or a MimeKit MimeMessage. Address and subject setters pass values
 * through EmailUtility helpers and ConfigParameter.SetMember before storing them. The binary
 * layout grows through nested version checks, so Write, Read and Randomize must keep the same
 * field order and the same version thresholds. The failure count and last-failure time kept here
 * drive HasTooManyFailures and IsNotSleeping, while IsNotTooOld uses the creation time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Linq;
using System.Net.Http;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using MimeKit;
using MimeKit.Utils;

namespace MivoRia.Common.Core.Net
{
    /// <summary>
    /// Write, Read and Randomize branch on the Version property rather than on CurrentVersion, so
    /// the stored Version decides which fields a record carries.
    /// </summary>
    public class EmailMessage : BaseVersionedData, IEquatable<EmailMessage>, IRandomize
    {
        /// <summary>
        /// Each call to RandomizeUtility in Randomize passes the caller's dictionary together with
        /// one of these defaults, and each default is built with the matching public key constant
        /// below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBcc = new EnglishStringRandomizeParameter(RandomizeBccKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        private static readonly RandomizeParameter RandomizeBody = new EnglishStringRandomizeParameter(RandomizeBodyKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        private static readonly RandomizeParameter RandomizeBodyHtml = new EnglishStringRandomizeParameter(RandomizeBodyHtmlKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        private static readonly RandomizeParameter RandomizeCC = new EnglishStringRandomizeParameter(RandomizeCCKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        private static readonly RandomizeParameter RandomizeCountFailures = new RandomizeParameter(RandomizeCountFailuresKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDateCreatedUtc = new RandomizeParameter(RandomizeDateCreatedUtcKey, 1, 100);
        // ReSharper disable InconsistentNaming
        private static readonly RandomizeParameter RandomizeFrom = new EnglishStringRandomizeParameter(RandomizeFromKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        // ReSharper restore InconsistentNaming
        private static readonly RandomizeParameter RandomizeIsBodyHtml = new BooleanRandomizeParameter(RandomizeIsBodyHtmlKey);
        /// <summary>
        /// Five of the ten candidates are null, and the rest mix non-JSON text with valid JSON, so
        /// random records exercise JsonData both when it is absent and when it is present.
        /// </summary>
        private static readonly RandomizeParameter RandomizeJsonData = new RandomizeParameter(RandomizeJsonDataKey, new string[]{null /* we want frequency of null to increase */,
            null, null, null, null, "junk", "123", "whatever", @"{""key1"":""value1""}", @"[123,456,789]"});
        /// <summary>
        /// Five of the seven candidates are null and the two non-null ones are the same string, so
        /// the MessageKey branch in Randomize usually leaves MessageOrder at zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMessageKey = new RandomizeParameter(RandomizeMessageKeyKey, new string[] { null /* we want frequency of null to increase */, null, null, null, null, "101", "101" });
        private static readonly RandomizeParameter RandomizeMessageOrder = new RandomizeParameter(RandomizeMessageOrderKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeLastFailureTimeUtc = new RandomizeParameter(RandomizeLastFailureTimeUtcKey, 1, 100);
        /// <summary>
        /// The candidates are the three MailPriority values; Randomize draws them as a byte and
        /// casts back, which works because these enum values are small.
        /// </summary>
        private static readonly RandomizeParameter RandomizePriority = new RandomizeParameter(RandomizePriorityKey, new long[]{(long)MailPriority.Normal, (long)MailPriority.Low,
    (long)MailPriority.High});
        private static readonly RandomizeParameter RandomizeSubject = new EnglishStringRandomizeParameter(RandomizeSubjectKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        // ReSharper disable InconsistentNaming
        private static readonly RandomizeParameter RandomizeTo = new EnglishStringRandomizeParameter(RandomizeToKey, RandomizeStringCase.AnyWithSpaces, 8, 24);
        // ReSharper restore InconsistentNaming
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        /// <summary>
        /// Eight of the ten candidates are zero, so most random records get no attachments; the
        /// count is only used when the drawn version is above 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAttachments = new RandomizeParameter(RandomizeCountAttachmentsKey, new long[]{ 0, 0, 0, 0, 0, 0, 0, 0, 1, 2});

        /// <summary>
        /// Raising this requires a new innermost version branch in Write, Read and Randomize,
        /// placed the same way in all three, or records at the new version will be misread.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        public const string ClassName = "EmailMessage";
        public const string RandomizeBccKey = "EmailMessage.Bcc";
        public const string RandomizeBodyHtmlKey = "EmailMessage.BodyHtml";
        public const string RandomizeBodyKey = "EmailMessage.Body";
        public const string RandomizeCCKey = "EmailMessage.Cc";
        public const string RandomizeCountFailuresKey = "EmailMessage.CountFailures";
        public const string RandomizeDateCreatedUtcKey = "EmailMessage.DateCreatedUtc";
        public const string RandomizeFromKey = "EmailMessage.From";
        public const string RandomizeIsBodyHtmlKey = "EmailMessage.IsBodyHtml";
        public const string RandomizeJsonDataKey = "EmailMessage.JsonData";
        public const string RandomizeLastFailureTimeUtcKey = "EmailMessage.LastFailureTimeUtc";
        public const string RandomizeMessageKeyKey = "EmailMessage.MessageKey";
        public const string RandomizeMessageOrderKey = "EmailMessage.MessageOrder";
        public const string RandomizePriorityKey = "EmailMessage.Priority";
        public const string RandomizeSubjectKey = "EmailMessage.Subject";
        public const string RandomizeToKey = "EmailMessage.To";
        public const string RandomizeVersionKey = "EmailMessage.Version";
        public const string RandomizeCountAttachmentsKey = "EmailMessage.CountAttachments";

        // ReSharper disable InconsistentNaming
        public const int EmailMaxNumberOfReceipients = 500;
        public const int EmailAverageEmailAddressLength = 24;
        public const int EmailMessageReceipientsMaxLength = EmailMaxNumberOfReceipients * EmailAverageEmailAddressLength; // 500 * 24 = 12000
        // ReSharper restore InconsistentNaming
        private bool _isBodyHtml;
        /// <summary>
        /// Set to UtcNow by the constructors; IsNotTooOld measures age from it.
        /// </summary>
        private DateTime _dateCreatedUtc;
        private string _bcc;
        private string _body;
        private string _bodyHtml;
        private string _cc;
        /// <summary>
        /// Null when nothing has been set or when the last assigned address failed validation; the
        /// From getter then returns a fixed fallback.
        /// </summary>
        private string _from;
        private string _jsonData;
        private string _messageKey;
        private string _subject;
        private string _to;
        private MailPriority _priority;
        /// <summary>
        /// DateTime.MinValue means no failure has been recorded, which IsNotSleeping treats as
        /// ready to retry.
        /// </summary>
        private DateTime _lastFailureTimeUtc;
        private byte _countFailures;
        /// <summary>
        /// Null until AddAttachment creates it; Read and Randomize reset it to null before their
        /// version-gated steps.
        /// </summary>
        private List<EmailMessageAttachment> _listAttachments;

        /// <summary>
        /// Only the creation time is set, so From uses its fallback and Priority is
        /// MailPriority.Normal, the enum's zero value.
        /// </summary>
        public EmailMessage() =>
            _dateCreatedUtc = DateTime.UtcNow;

        public EmailMessage(string from, string to, string subject, string body) :
            this(from, to, null, null, subject, body, false, null, MailPriority.Normal)
        {
        }

        public EmailMessage(string from, string to, string subject, string body, bool isBodyHtml) :
            this(from, to, null, null, subject, body, isBodyHtml, null, MailPriority.Normal)
        {
        }

        public EmailMessage(string from, string to, string cc, string subject, string body) :
            this(from, to, cc, null, subject, body, false, null, MailPriority.Normal)
        {
        }

        public EmailMessage(string from, string to, string cc, string subject, string body, bool isBodyHtml) :
            this(from, to, cc, null, subject, body, isBodyHtml, null, MailPriority.Normal)
        {
        }

        public EmailMessage(string from, string to, string cc, string bcc, string subject, string body,
            bool isBodyHtml) : this(from, to, cc, bcc, subject, body, isBodyHtml, null, MailPriority.Normal)
        {
        }

        public EmailMessage(string from, string to, string cc, string bcc, string subject, string body,
            bool isBodyHtml, string bodyHtml) : this(from, to, cc, bcc, subject, body, isBodyHtml, bodyHtml, MailPriority.Normal)
        {
        }

        /// <summary>
        /// Addresses, subject and body go through their property setters, so the same sanitizing
        /// and length arguments apply here as on later assignment.
        /// </summary>
        public EmailMessage(string from, string to, string cc, string bcc, string subject, string body,
            bool isBodyHtml, string bodyHtml, MailPriority priority)
        {
            _dateCreatedUtc = DateTime.UtcNow;
            From = from;
            To = to;
            CC = cc;
            Bcc = bcc;
            Subject = subject;
            Body = body;
            _isBodyHtml = isBodyHtml;
            // BodyHtml is kept only for a plain-text body; with isBodyHtml true the bodyHtml
            // argument is dropped, matching CopyTo(MailMessage), which adds an HTML view only in
            // the plain-text case.
            if (!_isBodyHtml)
                BodyHtml = bodyHtml;

            _priority = priority;
        }

        /// <summary>
        /// Returns the live list, or null when no attachment was ever added.
        /// </summary>
        public List<EmailMessageAttachment> Attachments =>
            _listAttachments;

        public string Bcc
        {
            get => _bcc;

            // The address list is passed through EmailUtility.GetSafeAddresses, then stored
            // through SetMember with the shared recipient-length argument and the lower-case
            // option.
            set => ConfigParameter.SetMember(ref _bcc,
                EmailUtility.GetSafeAddresses(value),
                EmailMessageReceipientsMaxLength, RandomizeBccKey,
                ConfigParameter.SetMemberOptions.ForceToLower);
        }

        public string Body
        {
            get => _body;
            set => _body = value;
        }

        public string BodyHtml
        {
            get => _bodyHtml;
            set => _bodyHtml = value;
        }

        public string CC
        {
            get => _cc;
            set => ConfigParameter.SetMember(ref _cc,
                EmailUtility.GetSafeAddresses(value), EmailMessageReceipientsMaxLength,
                "EmailMessage.CC",
                ConfigParameter.SetMemberOptions.ForceToLower);
        }

        /// <summary>
        /// A null list counts as zero. The byte cast is exact for lists built by AddAttachment,
        /// which stops adding at 255 items.
        /// </summary>
        public byte CountAttachments =>
            (byte)(_listAttachments?.Count ?? 0);

        public byte CountFailures
        {
            get => _countFailures;
            set => _countFailures = value;
        }

        public DateTime DateCreatedUtc =>
            _dateCreatedUtc;

        public string From
        {
            // Falls back to a fixed no-reply sender when none is stored, so both CopyTo methods
            // always have a From value to build.
            get => _from ?? "noreply@mivoria.com";
            set
            {
                // The address is sanitized first and then validated; an invalid value clears the
                // stored sender instead of keeping the old one, so the getter falls back.
                var from = EmailUtility.SanitizeAddress(value);
                if (EmailUtility.IsValidAddress(from))
                    ConfigParameter.SetMember(ref _from, from, 255,
                        RandomizeFromKey,
                        ConfigParameter.SetMemberOptions.ForceToLower);
                else
                    _from = null;
            }
        }

        public bool HasMessageKey =>
            null != MessageKey;

        /// <summary>
        /// The comparison is strict: a count equal to EmailUtility.MaxFailures does not yet count
        /// as too many.
        /// </summary>
        public bool HasTooManyFailures =>
            _countFailures > EmailUtility.MaxFailures;

        public bool IsBodyHtml
        {
            get => _isBodyHtml;
            set => _isBodyHtml = value;
        }

        public string JsonData
        {
            get => _jsonData;
            // The value is stored as given, with 65535 passed as the length argument; it is not
            // parsed, so non-JSON text is accepted, as the randomize pool shows.
            set => ConfigParameter.SetMember(ref _jsonData, value, 65535, RandomizeJsonDataKey, ConfigParameter.SetMemberOptions.None);
        }

        public DateTime LastFailureTimeUtc
        {
            get => _lastFailureTimeUtc;
            set => _lastFailureTimeUtc = value;
        }

        public string MessageKey
        {
            get => _messageKey;
            set
            {
                ConfigParameter.SetMember(ref _messageKey,
                value, 255, RandomizeMessageKeyKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>
        /// Serialized only when MessageKey is non-null, so an order set without a key reads back as
        /// zero.
        /// </summary>
        public long MessageOrder { get; set; }

        public MailPriority Priority
        {
            get => _priority;
            set => _priority = value;
        }

        public string Subject
        {
            get => _subject;
            set
            {
                var subject = value;
                if (null != subject)
                {
                    // Cutting at the first CR or LF keeps only the first line: "Hello\r\nX"
                    // becomes "Hello", while a subject that starts with "\n" has index 0 and
                    // becomes null.
                    var index = value.IndexOfAny(BAD_SUBJECT_CHARACTERS);
                    if (0 < index)
                        subject = subject.Substring(0, index);
                    else if (0 == index)
                        subject = null;
                }

                ConfigParameter.SetMember(ref _subject, subject, 1024, RandomizeSubjectKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        public string To
        {
            get => _to;
            set => ConfigParameter.SetMember(ref _to, EmailUtility.GetSafeAddresses(value),
                EmailMessageReceipientsMaxLength, RandomizeToKey,
                ConfigParameter.SetMemberOptions.ForceToLower);
        }

        public override byte CurrentVersion =>
            CurrentVersionValue;

        /// <summary>
        /// Not serialized, compared or randomized, so it exists only in memory.
        /// </summary>
        internal DateTime DequeuedTimestampUtc { get; set; }

        /// <summary>
        /// Delegates to RandomizeUtility, supplying this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters) =>
            RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// The field order after base.Write is fixed and must match Read exactly. Each nested check
        /// adds the fields introduced at that version: failure time and count at 2, attachments at
        /// 3, message key and order at 4, JSON data at 5. For example, a Version 3 record stops
        /// after the attachments.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _dateCreatedUtc);
            writer.Write(_isBodyHtml);
            BinaryFileUtility.WriteVarString1(writer, _from);
            BinaryFileUtility.WriteVarString2(writer, _to);
            BinaryFileUtility.WriteVarString2(writer, _cc);
            BinaryFileUtility.WriteVarString2(writer, _bcc);
            BinaryFileUtility.WriteVarString2(writer, _subject);
            BinaryFileUtility.WriteVarString4(writer, _body);
            BinaryFileUtility.WriteVarString4(writer, _bodyHtml);
            writer.Write((byte)_priority);
            byte version = Version;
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
                        // The order is written only alongside a key; Read uses the same null test
                        // to decide whether an Int64 follows, so the two checks must stay in step.
                        if (null != _messageKey)
                            writer.Write(MessageOrder);
                        if (4 < version)
                        {
                            BinaryFileUtility.WriteVarString2(writer, _jsonData);
                        }
                    }
                }
            }
            // Closes the record after the last version-gated field; Read expects the matching
            // marker through ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads in the same order as Write. Fields added after version 1 are reset first, so a
        /// record at an older version leaves them at zero, null or DateTime.MinValue instead of
        /// keeping values from a previous read into this object.
        /// </summary>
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
            // Reverses the single-byte cast that Write used for the priority.
            _priority = (MailPriority)reader.ReadByte();
            _countFailures = 0;
            _listAttachments = null;
            _lastFailureTimeUtc = DateTime.MinValue;
            _jsonData = null;
            _messageKey = null;
            MessageOrder = 0;
            byte version = Version;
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
                        if (null != _messageKey)
                            MessageOrder = reader.ReadInt64();
                        if (4 < version)
                        {
                            BinaryFileUtility.ReadVarString2(reader, ref _jsonData);
                        }
                    }
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Builds the opening of an HTML table and its header row, with columns in the same order
        /// as the cells GetMonitorContent writes.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table().Tr().Th("Date-Created (UTC)").Th("Is-Body-HTML?").Th("From")
                .Th("To").Th("CC").Th("BCC").Th("Subject")
                .Th("Body").Th("Body-HTML").Th("Message-Key").Th("Message-Order")
                .Th("JSON-Data")
                .TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// Writes one table row for this message in the header's column order; text is
        /// HTML-encoded, and several cells use a non-breaking space when the encoded value is null.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Tr().Td(DateTimeUtility.GetString(_dateCreatedUtc, DateTimeUtility.Format.MMDDYYYYHHMISS))
                .Td(_isBodyHtml).Td(HttpUtility.HtmlEncode(_from)).Td(HttpUtility.HtmlEncode(_to)).Td(HttpUtility.HtmlEncode(_cc) ?? "&nbsp;")
                .Td(HttpUtility.HtmlEncode(_bcc) ?? "&nbsp;").Td(HttpUtility.HtmlEncode(_subject) ?? "&nbsp;").Td(HttpUtility.HtmlEncode(_body) ?? "&nbsp;")
                .Td(HttpUtility.HtmlEncode(_bodyHtml) ?? "&nbsp;").Td(HttpUtility.HtmlEncode(MessageKey)).Td(MessageOrder).Td(HttpUtility.HtmlEncode(_jsonData))
                .TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// Compares the base data and then every serialized field; DequeuedTimestampUtc is not part
        /// of equality. CountAttachments is compared before AreAttachmentsEqual, and &amp;&amp;
        /// short-circuits, so the element loop runs only when both lists have the same length.
        /// </summary>
        public bool Equals(EmailMessage other) =>
            base.Equals(other)
            && _isBodyHtml.Equals(other._isBodyHtml)
            && _dateCreatedUtc.Equals(other._dateCreatedUtc)
            && string.Equals(_bcc, other._bcc)
            && string.Equals(_body, other._body)
            && string.Equals(_bodyHtml, other._bodyHtml)
            && string.Equals(_cc, other._cc)
            && string.Equals(_from, other._from)
            && string.Equals(_subject, other._subject)
            && string.Equals(_to, other._to)
            && _priority.Equals(other._priority)
            && _lastFailureTimeUtc.Equals(other._lastFailureTimeUtc)
            && _countFailures.Equals(other._countFailures)
            && CountAttachments.Equals(other.CountAttachments)
            && string.Equals(_messageKey, other._messageKey)
            && MessageOrder.Equals(other.MessageOrder)
            && string.Equals(_jsonData, other._jsonData)
            && AreAttachmentsEqual(other);

        /// <summary>
        /// Compares attachments pairwise by index, so the same attachments in a different order are
        /// unequal. It relies on Equals having matched the counts first, which keeps other's
        /// indexes in range.
        /// </summary>
        private bool AreAttachmentsEqual(EmailMessage other)
        {
            var eq = true;
            var countAttachments = (int)CountAttachments;
            if (eq && 0 < countAttachments)
            {
                for (int index = 0; index < countAttachments; index++)
                {
                    eq = _listAttachments[index].Equals(other._listAttachments[index]);
                    if (!eq)
                        break;
                }
            }
            return eq;
        }

        /// <summary>
        /// Version is drawn first because the nested blocks depend on it, mirroring Write and Read.
        /// String fields are assigned through their setters, so random text is sanitized just as
        /// real input is. Version-gated fields are reset before the blocks, so a lower drawn
        /// version leaves them at their defaults.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isBodyHtml = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBodyHtml);
            _dateCreatedUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeDateCreatedUtc);
            Bcc = RandomizeUtility.RandomString(parameters, RandomizeBcc);
            Body = RandomizeUtility.RandomString(parameters, RandomizeBody);
            BodyHtml = RandomizeUtility.RandomString(parameters, RandomizeBodyHtml);
            CC = RandomizeUtility.RandomString(parameters, RandomizeCC);
            From = RandomizeUtility.RandomString(parameters, RandomizeFrom);
            Subject = RandomizeUtility.RandomString(parameters, RandomizeSubject);
            To = RandomizeUtility.RandomString(parameters, RandomizeTo);
            _priority = (MailPriority)RandomizeUtility.RandomByte(parameters, RandomizePriority);
            _countFailures = 0;
            _listAttachments = null;
            _lastFailureTimeUtc = DateTime.MinValue;
            _jsonData = null;
            MessageKey = null;
            MessageOrder = 0;
            byte version = Version;
            if (1 < version)
            {
                _lastFailureTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastFailureTimeUtc);
                _countFailures = RandomizeUtility.RandomByte(parameters, RandomizeCountFailures);
                if (2 < version)
                {
                    // The attachment count comes from the zero-heavy pool, and
                    // RandomizeUtility.RandomizeList builds the list from it.
                    RandomizeUtility.RandomizeList(ref _listAttachments, RandomizeUtility.RandomByte(parameters, RandomizeCountAttachments), true);
                    if (3 < version)
                    {
                        MessageKey = RandomizeUtility.RandomString(parameters, RandomizeMessageKey);
                        // Checks the stored field after the setter has run, so an order is drawn
                        // only when a key was actually kept, matching the null test in Write.
                        if (null != _messageKey)
                            MessageOrder = RandomizeUtility.RandomLong(parameters, RandomizeMessageOrder);
                        if (4 < version)
                        {
                            JsonData = RandomizeUtility.RandomString(parameters, RandomizeJsonData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the message's age is under the span. For example, a message created at 10:00
        /// and checked at 10:04 with a five-minute span is 4 minutes old, which gives true; at
        /// exactly 10:05 it gives false.
        /// </summary>
        public bool IsNotTooOld(DateTime utcNow, TimeSpan spanMinMessageAgeSecToRemove) =>
            spanMinMessageAgeSecToRemove > (utcNow - _dateCreatedUtc);

        /// <summary>
        /// A message that has never failed is always ready. Otherwise it is ready once at least the
        /// span has passed since the last failure: with a failure at 10:00:00 and a 30-second span,
        /// 10:00:29 gives false and 10:00:30 gives true.
        /// </summary>
        public bool IsNotSleeping(DateTime utcNow, TimeSpan spanMinSleepSecBetweenFailures) =>
            _lastFailureTimeUtc.Equals(DateTime.MinValue)
            || spanMinSleepSecBetweenFailures <= (utcNow - _lastFailureTimeUtc);

        /// <summary>
        /// A null argument throws before the list is created. Once 255 attachments are held, the
        /// method returns false and leaves the list unchanged, which keeps CountAttachments within
        /// a byte.
        /// </summary>
        public bool AddAttachment(EmailMessageAttachment attachment)
        {
            if (null == attachment)
                throw new ArgumentNullException(nameof(attachment));
            if (null == _listAttachments)
                _listAttachments = new List<EmailMessageAttachment>();
            bool added = _listAttachments.Count < byte.MaxValue;
            if (added)
                _listAttachments.Add(attachment);
            return added;
        }

        /// <summary>
        /// Records a failure for HasTooManyFailures and starts the wait that IsNotSleeping checks;
        /// under C#'s default unchecked arithmetic the byte counter goes from 255 to 0.
        /// </summary>
        public void IncrementFailures()
        {
            _countFailures++;
            _lastFailureTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The sender uses the From property, so the fallback applies when none is stored; each
        /// recipient list is filled through EmailUtility.SetSafeAddresses.
        /// </summary>
        public void CopyTo(MailMessage msg)
        {
            msg.IsBodyHtml = _isBodyHtml;
            msg.From = new MailAddress(From);
            EmailUtility.SetSafeAddresses(_to, msg.To);
            EmailUtility.SetSafeAddresses(_cc, msg.CC);
            EmailUtility.SetSafeAddresses(_bcc, msg.Bcc);
            msg.Subject = _subject;
            msg.SubjectEncoding = Encoding.UTF8;
            msg.Body = _body;
            msg.BodyEncoding = Encoding.UTF8;
            msg.Priority = _priority;
            // Clearing views and attachments first lets the same MailMessage be filled again
            // without keeping parts from an earlier copy.
            msg.AlternateViews.Clear();
            msg.Attachments.Clear();
            // An HTML alternative is added only for a plain-text body that also has BodyHtml; when
            // IsBodyHtml is true, Body is the HTML and BodyHtml is ignored here.
            if (!_isBodyHtml && (null != _bodyHtml))
            {
                AlternateView alternateViewHtml = null;
                var contentHtml = new System.Net.Mime.ContentType("text/html");
                // Text without an "<html>" tag, in any letter case, is wrapped in a full HTML 4.0
                // document that declares UTF-8; text that already contains the tag is used as it
                // is.
                if (-1 == _bodyHtml.IndexOf("<html>", 0, StringComparison.InvariantCultureIgnoreCase))
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat(CultureInfo.InvariantCulture, "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML>\r\n<HEAD>\r\n<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">\r\n</HEAD>\r\n<BODY>\r\n{0}</BODY>\r\n</HTML>", _bodyHtml);
                    alternateViewHtml = AlternateView.CreateAlternateViewFromString(builder.ToString(), contentHtml);
                }
                else
                {
                    alternateViewHtml = AlternateView.CreateAlternateViewFromString(_bodyHtml, contentHtml);
                }
                msg.AlternateViews.Add(alternateViewHtml);
            }

            var countAttachments = CountAttachments;
            if (0 < countAttachments)
            {
                for (int index = 0; index < countAttachments; index++)
                {
                    var attachment = _listAttachments[index];
                    // The bytes of each attachment are wrapped in a new MemoryStream that is
                    // handed to the Attachment.
                    var stream = new MemoryStream(attachment.Content);
                    msg.Attachments.Add(new Attachment(stream, attachment.FileName,
                        attachment.ContentType));
                }
            }
        }

        /// <summary>
        /// A new Message-Id is generated on every call, so copying the same record twice gives two
        /// different ids. The From value serves as both the sender's display name and its address.
        /// </summary>
        public void CopyTo(MimeMessage msg)
        {
            msg.MessageId = MimeUtils.GenerateMessageId();
            msg.From.Clear();
            msg.From.Add(new MailboxAddress(From, From));
            EmailUtility.SetSafeAddresses(_to, msg.To);
            EmailUtility.SetSafeAddresses(_cc, msg.Cc);
            EmailUtility.SetSafeAddresses(_bcc, msg.Bcc);
            msg.Subject = _subject;

            // Only the three MailPriority values are mapped; any other stored value leaves
            // msg.Priority unchanged.
            switch (_priority)
            {
                case MailPriority.High: msg.Priority = MessagePriority.Urgent; break;
                case MailPriority.Normal: msg.Priority = MessagePriority.Normal; break;
                case MailPriority.Low: msg.Priority = MessagePriority.NonUrgent; break;
            }

            var builder = new BodyBuilder();
            // When IsBodyHtml is true, Body is still set as the text part, and it is also used
            // below as the HTML part if BodyHtml is null.
            if (!string.IsNullOrEmpty(_body))
                builder.TextBody = _body;
            // BodyHtml is preferred. With IsBodyHtml true and BodyHtml null, Body is used as the
            // HTML; with IsBodyHtml false and BodyHtml null, there is no HTML part.
            var bodyHtml = _bodyHtml ?? (_isBodyHtml ? _body : null);
            if (!string.IsNullOrEmpty(bodyHtml))
            {
                // Uses the same wrapping rule as the MailMessage path, so both senders produce the
                // same HTML document.
                if (-1 == bodyHtml.IndexOf("<html>", 0, StringComparison.InvariantCultureIgnoreCase))
                {
                    var builderBody = new StringBuilder();
                    builderBody.AppendFormat(CultureInfo.InvariantCulture, "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML>\r\n<HEAD>\r\n<META http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\">\r\n</HEAD>\r\n<BODY>\r\n{0}</BODY>\r\n</HTML>", bodyHtml);
                    builder.HtmlBody = builderBody.ToString();
                }
                else
                {
                    builder.HtmlBody = bodyHtml;
                }
            }

            var countAttachments = CountAttachments;
            if (0 < countAttachments)
            {
                EmailMessageAttachment attachment;
                for (int index = 0; index < countAttachments; index++)
                {
                    attachment = _listAttachments[index];
                    var contentType = attachment.ContentType;
                    // A missing or unparsable content type falls back to the overload without one,
                    // which leaves MimeKit to pick the type.
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        if (MimeKit.ContentType.TryParse(contentType, out var contentTypeValue))
                            builder.Attachments.Add(attachment.FileName, attachment.Content,
                                contentTypeValue);
                        else
                            builder.Attachments.Add(attachment.FileName, attachment.Content);
                    }
                    else {
                        builder.Attachments.Add(attachment.FileName, attachment.Content);
                    }
                }
            }
            // BodyBuilder combines the text part, the HTML part and the attachments into one body
            // that replaces any existing msg.Body.
            msg.Body = builder.ToMessageBody();
        }

        /// <summary>
        /// Carriage return and line feed; the Subject setter cuts the value at the first of either.
        /// </summary>
        private static readonly char[] BAD_SUBJECT_CHARACTERS = "\n\r".ToCharArray();
    }
}
