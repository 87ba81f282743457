/*
 * Models an outgoing mail as plain fields and turns it into a MimeKit message for sending.
 * ToMimeMessage maps each address to a MailboxAddress whose display name is the part before '@',
 * and copies the subject and a plain-text body when present. The default struct value is the
 * Invalid marker, and the operators, Equals and IsInvalid all use a field-by-field value
 * comparison, not identity.
 */
using Mivoria.Hawk.Agent.Common.Utility;
using MimeKit;
using System;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.Domain.DataTypes
{
    internal struct EmailRequest
    {
        /// <summary>
        /// Default value with every field null, used as the sentinel for a missing request.
        /// </summary>
        public static readonly EmailRequest Invalid = new EmailRequest();

        public string From { get; private set; }
        public string[] To { get; private set; }
        public string[] Cc { get; private set; }
        public string[] Bcc { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }


        public bool IsInvalid => this == Invalid;
        public EmailRequest(string from, string[] to, string[] cc, string[] bcc, string subject, string body)
        {
            this.From = from;
            this.To = to;
            this.Cc = cc;
            this.Bcc = bcc;
            this.Subject = subject;
            this.Body = body;
        }

        /// <summary>
        /// Builds a fresh MimeMessage on each call. From, Cc, Bcc, Subject and Body are skipped
        /// when null, but To is enumerated directly, so it must be non-null. Each address must
        /// contain '@' or GetUserFromEmailAddress throws ArgumentException.
        /// </summary>
        public MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage();

            if (From != null)
            {
                message.From.Add(new MailboxAddress(GetUserFromEmailAddress(this.From), From));
            }
            foreach (var to in To)
            {
                message.To.Add(new MailboxAddress(GetUserFromEmailAddress(to), to));
            }

            if (Cc != null)
            {
                foreach (var cc in Cc)
                {
                    message.Cc.Add(new MailboxAddress(GetUserFromEmailAddress(cc), cc));
                }
            }

            if (Bcc != null)
            {
                foreach (var bcc in Bcc)
                {
                    message.Bcc.Add(new MailboxAddress(GetUserFromEmailAddress(bcc), bcc));
                }
            }

            if (Subject != null)
            {
                message.Subject = this.Subject;
            }
            if (Body != null)
            {
                // The body becomes a single text/plain part.
                message.Body = new TextPart(Constants.MimeMessageMediaSubtypePlainText)
                {
                    Text = this.Body
                };
            }
            return message;
        }
        /// <summary>
        /// Takes everything before the first '@' as the display name. With '@' at index 4 the first
        /// four characters are returned, and with '@' at index 0 the name is empty.
        /// </summary>
        private string GetUserFromEmailAddress(string emailAddress)
        {
            var index = emailAddress.IndexOf('@');
            if (index >= 0)
            {
                return emailAddress.Substring(0, index);
            }
            throw new ArgumentException("The given email address is not valid");
        }

        public static bool operator ==(EmailRequest r1, EmailRequest r2)
        {
            return r1.Equals(r2);
        }

        public static bool operator !=(EmailRequest r1, EmailRequest r2)
        {
            return !r1.Equals(r2);
        }

        public override bool Equals(Object obj)
        {
            if ((obj != null) && (obj.GetType() == this.GetType()))
            {
                EmailRequest req = (EmailRequest)obj;
                // All six fields must match: strings compare with the invariant culture, and
                // arrays through AgentComparisonUtility.ArraysEqual.
                return string.Equals(req.From, this.From, StringComparison.InvariantCulture) && AgentComparisonUtility.ArraysEqual(req.To, this.To) && AgentComparisonUtility.ArraysEqual(req.Cc, this.Cc) && AgentComparisonUtility.ArraysEqual(req.Bcc, this.Bcc) && string.Equals(req.Subject, this.Subject, StringComparison.InvariantCulture) && string.Equals(req.Body, this.Body, StringComparison.InvariantCulture);
            }

            return false;
        }

        public override int GetHashCode()
        {
            int fromHash = (this.From == null ? 0 : this.From.GetHashCode());
            int toHash = (this.To == null ? 0 : this.To.GetHashCode());
            int ccHash = (this.Cc == null ? 0 : this.Cc.GetHashCode());
            int bccHash = (this.Bcc == null ? 0 : this.Bcc.GetHashCode());
            int subjectHash = (this.Subject == null ? 0 : this.Subject.GetHashCode());
            int bodyHash = (this.Body == null ? 0 : this.Body.GetHashCode());

            return (fromHash ^ toHash ^ ccHash ^ bccHash ^ subjectHash ^ bodyHash);
        }

        public override string ToString()
        {
            // Requests equal to Invalid print a fixed marker instead of their fields.
            return (this == Invalid) ?
                "[<invalid-email-request>]" :
                string.Format("[from:{0},to:{1},cc:{2},bcc:{3},subject:{4},body:{5}]", this.From, this.To?.ToString(), this.Cc?.ToString(), this.Bcc?.ToString(), this.Subject, this.Body);

        }

    }
}
