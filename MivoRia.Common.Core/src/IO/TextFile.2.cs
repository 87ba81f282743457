/*
 * Wraps the non-generic TextFile so its data and header are exposed as TData and THeader. The Data
 * setter and the ReadData/WriteData overrides check at run time that the object is a TData and
 * throw TextFileException if it is not. The typed overloads skip that check, since the compiler
 * already enforces the type. Every constructor funnels into the last one, which defaults to CRLF
 * records, comma fields and double-quote escaping.
 */
using System.Globalization;
using System.Linq;

namespace MivoRia.Common.Core.IO
{
	public class TextFile<THeader, TData> : TextFile where THeader : class, ITextReaderWriter where TData : class, ITextReaderWriter
	{
		/// <summary>
		/// Null when no data is set, because casting a null reference succeeds.
		/// </summary>
		public TData DataObject
		{
			get
			{
				return (TData)((object)Data);
			}
		}
		public THeader HeaderObject
		{
			get
			{
				return (THeader)((object)Header);
			}
		}
		public override object Data
		{
			get
			{
				return base.Data;
			}
			set
			{
				// Null clears the data; any other value must be a TData, so TextFile<H,D> given a
				// non-D object throws.
				if (value != null)
				{
					TData tData = value as TData;
					if (tData == null)
					{
						throw new TextFileException(string.Format(CultureInfo.InvariantCulture, "The 'TextFile<{0},{1}>.Data' property must be set to a '{1}' object.", new object[]
						{
							typeof(THeader).Name,
							typeof(TData).Name
						}));
					}
					base.Data = tData;
					return;
				}
				else
				{
					base.Data = null;
				}
			}
		}
		public override object Header
		{
			get
			{
				return base.Header;
			}
			set
			{
				// Null clears the header; a non-null value is only checked against
				// ITextReaderWriter, not THeader.
				if (value != null)
				{
					ITextReaderWriter tHeader = value as ITextReaderWriter;
					if (tHeader == null)
					{
						throw new TextFileException(string.Format(CultureInfo.InvariantCulture, "The 'TextFile<{0},{1}>.Data' property must be set to a '{0}' object.", new object[]
						{
							typeof(THeader).Name,
							typeof(TData).Name
						}));
					}
					base.Header = tHeader;
					return;
				}
				else
				{
					base.Header = null;
				}
			}
		}
		public TextFile() : this(null, false, default(TData), default(THeader), "\r\n", ',', '"')
		{
		}
		public TextFile(string name) : this(name, false, default(TData), default(THeader), "\r\n", ',', '"')
		{
		}
		public TextFile(string name, bool isCompressed) : this(name, isCompressed, default(TData), default(THeader), "\r\n", ',', '"')
		{
		}
		public TextFile(string name, bool isCompressed, TData data) : this(name, isCompressed, data, default(THeader), "\r\n", ',', '"')
		{
		}
		public TextFile(string name, bool isCompressed, TData data, THeader header) : this(name, isCompressed, data, header, "\r\n", ',', '"')
		{
		}
		public TextFile(string name, bool isCompressed, TData data, string recordSeparator, char fieldSeparator, char fieldEscaper) : this(name, isCompressed, data, default(THeader), recordSeparator, fieldSeparator, fieldEscaper)
		{
		}
		/// <summary>
		/// Name, compression flag, data and header go to the base first; the three separators are
		/// set afterwards.
		/// </summary>
		public TextFile(string name, bool isCompressed, TData data, THeader header, string recordSeparator, char fieldSeparator, char fieldEscaper) : base(name, isCompressed, data, header)
		{
			RecordSeparator = recordSeparator;
			FieldEscaper = fieldEscaper;
			FieldSeparator = fieldSeparator;
		}
		public override bool ReadData(ITextReader data)
		{
			// Keeps the ITextReader signature but rejects any reader that is not a TData before
			// delegating.
			if (!((object)data is TData))
			{
				throw new TextFileException(string.Format(CultureInfo.InvariantCulture, "The 'TextFile<{0},{1}>.ReadData' method only accepts input coming from a '{1}' object.", new object[]
				{
					typeof(THeader).Name,
					typeof(TData).Name
				}));
			}
			return base.ReadData(data);
		}
		/// <summary>
		/// Calling base directly skips the runtime type check in the override above.
		/// </summary>
		public virtual bool ReadData(TData data)
		{
			return base.ReadData(data);
		}
		public override void WriteData(ITextWriter data)
		{
			// Same TData requirement as ReadData, applied to writers.
			if (!((object)data is TData))
			{
				throw new TextFileException(string.Format(CultureInfo.InvariantCulture, "The 'TextFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.", new object[]
				{
					typeof(THeader).Name,
					typeof(TData).Name
				}));
			}
			base.WriteData(data);
		}
		public virtual void WriteData(TData data)
		{
			base.WriteData(data);
		}
	}
}
