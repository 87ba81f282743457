using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Database
{
	/// <summary>
	/// Redirect SQL execution output to logger class.
	/// </summary>
	public class DbTextWriter : TextWriter
	{
		#region Private fields

		/// <summary>
		/// A format string that starts with this text, when passed to the params WriteLine
		/// overload, sends the buffered text to the log instead of being written itself.
		/// </summary>
		private const string _endChunkText = "-- Context:";

		/// <summary>
		/// This matches single '[' or ']' characters. WriteLine(string) removes them, turning
		/// "[dbo].[Users]" into "dbo.Users".
		/// </summary>
		private static Regex _bracketPattern = new Regex(@"(\[|\])", RegexOptions.None);

		private ILogger            _log;
		private StringBuilder      _sBuffer = new StringBuilder(100);

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor with a Log instance.
		/// </summary>
		public DbTextWriter(ILogger log) : base(CultureInfo.InvariantCulture)
		{
			// The log is not checked for null here. Only the flush in WriteLine(string, params
			// object[]) uses it.
			_log = log;
		}

		/// <summary>
		/// Encoding UTF8. Do not remove.
		/// </summary>
		public override Encoding Encoding
		{
			// TextWriter declares Encoding abstract, so this override is required even though
			// nothing here encodes bytes.
			get
			{
				return Encoding.UTF8;
			}
		}


		#endregion

		#region Public methods

		/// <summary>
		/// Flush. Do not remove.
		/// </summary>
		public override void Flush()
		{
		}


		/// <summary>
		/// Close the buffer and reset that size to 0.
		/// </summary>
		public override void Close()
		{
			// Buffered text that the end marker has not flushed is dropped here, not logged.
			_sBuffer.Length = 0;
		}


		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(bool value)
		{
			// Every Write overload forwards to WriteLine, so each Write call ends its own line in
			// the buffer instead of continuing the previous one.
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(char value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(char[] buffer)
		{
			WriteLine(buffer);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(decimal value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(double value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(float value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(int value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(long value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(object value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface
		/// </summary>
		/// <param name="value"></param>
		public override void Write(uint value)
		{
			WriteLine(value);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting.
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string format, object arg0)
		{
			// With one to three arguments the compiler picks the fixed-arity WriteLine overloads,
			// which never check for the end marker. Only the params overload does.
			WriteLine(format, arg0);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting.
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string format, params object[] arg)
		{
			WriteLine(format, arg);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with buffer having starting index and length.
		/// </summary>
		/// <param name="value"></param>
		public override void Write(char[] buffer, int index, int count)
		{
			WriteLine(buffer, index, count);
		}


		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting.
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string format, object arg0, object arg1)
		{
			WriteLine(format, arg0, arg1);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting.
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			WriteLine(format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(bool value)
		{
			// Primitive values are formatted with the invariant culture and then go through
			// WriteLine(string), so bracket removal applies to them too.
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(char value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(char[] buffer)
		{
			WriteLine(new string(buffer));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(decimal value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(double value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(float value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(int value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(long value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(object value)
		{
			WriteLine(value.ToString());
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(uint value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(ulong value)
		{
			WriteLine(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine()
		{
			_sBuffer.AppendLine();
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(string value)
		{
			// Only this path strips brackets. The format-based overloads append their text
			// unchanged.
			_sBuffer.AppendLine(_bracketPattern.Replace(value, ""));
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting and new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(string format, object arg0)
		{
			// This formats with the current culture, unlike the params overload, which uses the
			// invariant culture.
			_sBuffer.AppendFormat(format, arg0).AppendLine();
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting and new line at the end or data flush from buffer.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(string format, params object[] arg)
		{
			// The comparison is ordinal, so the marker must match exactly at the start of the
			// format. The marker line and its arguments are not buffered.
			if(format.StartsWith(_endChunkText, StringComparison.Ordinal))
			{
				_log.Debug(_sBuffer.ToString());
				// Clearing after logging means each chunk is logged only once.
				_sBuffer.Length = 0;
			}
			else
			{
				_sBuffer.AppendFormat(CultureInfo.InvariantCulture, format, arg);
				_sBuffer.AppendLine();
			}
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with buffer having starting index and length.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(char[] buffer, int index, int count)
		{
			_sBuffer.Append(buffer, index, count).AppendLine();
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting and new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(string format, object arg0, object arg1)
		{
			_sBuffer.AppendFormat(format, arg0, arg1).AppendLine();
		}

		/// <summary>
		/// Overloaded: integral LogWrite interface, with using string formatting and new line at the end.
		/// </summary>
		/// <param name="value"></param>
		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			_sBuffer.AppendFormat(format, arg0, arg1, arg2).AppendLine();
		}


		#endregion
	}
}
