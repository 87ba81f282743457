using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    /// <summary>
    /// Checks the mail addresses the policy reads from the message headers.
    /// </summary>
    internal static class EmailUtility
    {
        private const string AddressPattern = @"^[^@\s]+@[^@\s]+$";

        /// <summary>
        /// The address must parse as a mail address whose address part is one local part and one
        /// domain. The match can throw RegexMatchTimeoutException after regexTimeout.
        /// </summary>
        public static bool IsValidAddress(string address, Milliseconds regexTimeout)
            => MailAddress.TryCreate(address, out var mailAddress)
               && Regex.IsMatch(mailAddress.Address, AddressPattern, RegexOptions.None, TimeSpan.FromMilliseconds((double)regexTimeout));
    }
}
