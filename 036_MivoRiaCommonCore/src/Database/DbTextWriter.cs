/*
 * Collects text written through the TextWriter interface into an in-memory buffer and passes each
 * finished block to an injected logger as one Debug call. Every Write overload forwards to its
 * WriteLine counterpart, so each write becomes its own line. A params-array WriteLine whose format
 * starts with the context marker ends the block, and the buffer is then logged and emptied. Close
 * drops pending text without logging it.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using MivoRia.Common.Interfaces.Core;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Database
{
    public class DbTextWriter : TextWriter
    {
        private ILogger _log;
        /// <summary>
        /// Holds the lines of the current block and is emptied after each logged block.
        /// </summary>
        private StringBuilder _sBuffer = new(100);
        /// <summary>
        /// End-of-block prefix, matched ordinally and only in the params-array WriteLine overload.
        /// </summary>
        private const string _endChunkText = "-- Context:";

        public DbTextWriter(ILogger log) : base(CultureInfo.InvariantCulture)
        {
            _log = log;
        }

        /// <summary>
        /// Reported only, since the text stays in a string buffer and is never encoded here.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// Nothing is pushed out here, because buffered text reaches the logger only when the end
        /// marker arrives.
        /// </summary>
        public override void Flush()
        {
            return;
        }

        public override void Close()
        {
            _sBuffer.Length = 0;
            return;
        }

        /// <summary>
        /// Because of this forwarding, Write("a") followed by Write("b") yields two lines rather
        /// than "ab".
        /// </summary>
        public override void Write(bool value)
        {
            WriteLine(value);
        }

        public override void Write(char value)
        {
            WriteLine(value);
        }

        public override void Write(char[] buffer)
        {
            WriteLine(buffer);
        }

        public override void Write(decimal value)
        {
            WriteLine(value);
        }

        public override void Write(double value)
        {
            WriteLine(value);
        }

        public override void Write(float value)
        {
            WriteLine(value);
        }

        public override void Write(int value)
        {
            WriteLine(value);
        }

        public override void Write(long value)
        {
            WriteLine(value);
        }

        public override void Write(object value)
        {
            WriteLine(value);
        }

        public override void Write(string value)
        {
            WriteLine(value);
        }

        public override void Write(uint value)
        {
            WriteLine(value);
        }

        /// <summary>
        /// Reaches the single-argument WriteLine overload, which appends without checking for the
        /// end marker.
        /// </summary>
        public override void Write(string format, object arg0)
        {
            WriteLine(format, arg0);
        }

        /// <summary>
        /// This is the only Write path that reaches the end-marker check.
        /// </summary>
        public override void Write(string format, params object[] arg)
        {
            WriteLine(format, arg);
        }

        public override void Write(char[] buffer, int index, int count)
        {
            WriteLine(buffer, index, count);
        }

        public override void Write(string format, object arg0, object arg1)
        {
            WriteLine(format, arg0, arg1);
        }

        public override void Write(string format, object arg0, object arg1, object arg2)
        {
            WriteLine(format, arg0, arg1, arg2);
        }

        /// <summary>
        /// Matches one square bracket at a time, so WriteLine(string) removes every one:
        /// "[dbo].[Orders]" is stored as "dbo.Orders".
        /// </summary>
        private static Regex _bracketPattern = new Regex(@"(\[|\])");

        /// <summary>
        /// Scalars are rendered with the invariant culture, so 1.5 becomes "1.5" under any thread
        /// culture, and then go through the bracket-stripping string path.
        /// </summary>
        public override void WriteLine(bool value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(char value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(char[] buffer)
        {
            WriteLine(new string(buffer));
        }

        public override void WriteLine(decimal value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(double value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(float value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(int value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(long value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(object value)
        {
            WriteLine(value.ToString());
        }

        public override void WriteLine(uint value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine(ulong value)
        {
            WriteLine(value.ToString(CultureInfo.InvariantCulture));
        }

        public override void WriteLine()
        {
            _sBuffer.AppendLine();
        }

        public override void WriteLine(string value)
        {
            // Only this path removes brackets; the format overloads keep them.
            _sBuffer.AppendLine(_bracketPattern.Replace(value,""));
        }

        public override void WriteLine(string format, object arg0)
        {
            _sBuffer.AppendFormat(format, arg0).AppendLine();
        }

        public override void WriteLine(string format, params object[] arg)
        {
            // The marker line itself is neither formatted nor stored, and its arguments are
            // ignored.
            if (format.StartsWith(_endChunkText,StringComparison.Ordinal))
            {
                // The whole block goes out as one message, and an empty buffer still produces a
                // call with an empty string.
                _log.Debug(_sBuffer.ToString());
                _sBuffer.Length = 0;
            }
            else {
                // Non-marker lines are formatted with the invariant culture and end with a line
                // break.
                _sBuffer.AppendFormat(CultureInfo.InvariantCulture, format, arg);
                _sBuffer.AppendLine();
            }
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
            // Appends count characters starting at index, without removing brackets.
            _sBuffer.Append(buffer, index, count).AppendLine();
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
            _sBuffer.AppendFormat(format, arg0, arg1).AppendLine();
        }

        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            _sBuffer.AppendFormat(format, arg0, arg1, arg2).AppendLine();
        }
    }
}
