/*
 * Holds the result of reading one file chunk: the bytes, bit flags for compressed and last chunk,
 * an optional checksum, timestamps and the total file size. The flags live in one enum value,
 * travel as FlagsByte and are read or written bit by bit through IsCompressed and IsLastChunk.
 * GetMonitorContent renders this response with its request as an HTML page, decompressing the
 * bytes for display and linking to the previous and next chunks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
	/// <summary></summary>
	[DataContract(Namespace = "mivoria.com")]
	public class ReadFileChunkResponse : BaseResponse, IMonitorContent
	{
		/// <summary></summary>
		[Flags]
		public enum ChunkFlags
		{
			/// <summary></summary>
			None = 0,
			/// <summary></summary>
			IsLastChunk = 1,
			/// <summary></summary>
			IsCompressed = 2
		}

		/// <summary>
		/// Null means no checksum was supplied, and ValidateCheckSum then checks nothing.
		/// </summary>
		uint? _checkSum = null;
		byte[] _bytes = null;
		DateTime _creationTimeUtc;
		DateTime _lastWriteTimeUtc;
		ChunkFlags _flags;
		long _totalFileSize;
		ReadFileChunkRequest _request;

		/// <summary></summary>
		[DataMember]
		public byte[] Bytes
		{
			get { return _bytes; }
			set { _bytes = value; }
		}
		/// <summary></summary>
		public int BytesRead
		{
			// Counts the bytes as held, so a compressed chunk reports its compressed size; no
			// buffer gives 0.
			get
			{
				if (null == _bytes)
				{
					return 0;
				}
				return _bytes.Length;
			}
		}
		/// <summary></summary>
		[DataMember]
		public uint? CheckSum
		{
			get { return _checkSum; }
			set { _checkSum = value; }
		}
		/// <summary></summary>
		[DataMember]
		public DateTime CreationTimeUtc
		{
			get { return _creationTimeUtc; }
			set { _creationTimeUtc = value; }
		}
		/// <summary></summary>
		public ChunkFlags Flags
		{
			get { return _flags; }
			set { _flags = value; }
		}
		/// <summary></summary>
		[DataMember]
		public byte FlagsByte
		{
			// Flags itself is not a data member; its bits travel as this byte and are cast back
			// unchanged on receipt.
			get { return (byte)_flags; }
			set { _flags = (ChunkFlags)value; }
		}
		/// <summary></summary>
		public bool IsCompressed
		{
			get { return GetChunkFlags(ChunkFlags.IsCompressed); }
			set { SetChunkFlags(ChunkFlags.IsCompressed, value); }
		}
		/// <summary></summary>
		public bool IsLastChunk
		{
			get { return GetChunkFlags(ChunkFlags.IsLastChunk); }
			set { SetChunkFlags(ChunkFlags.IsLastChunk, value); }
		}
		/// <summary></summary>
		[DataMember]
		public DateTime LastWriteTimeUtc
		{
			get { return _lastWriteTimeUtc; }
			set { _lastWriteTimeUtc = value; }
		}
		/// <summary></summary>
		internal ReadFileChunkRequest Request
		{
			// Not serialized; GetMonitorContent dereferences it, so it must be set before
			// rendering.
			get { return _request; }
			set { _request = value; }
		}
		/// <summary></summary>
		[DataMember]
		public long TotalFileSize
		{
			get { return _totalFileSize; }
			set { _totalFileSize = value; }
		}

		/// <summary></summary>
		public ReadFileChunkResponse()
			:
			base()
		{ }
		/// <summary></summary>
		/// <param name="state"></param>
		public ReadFileChunkResponse(FileSystemConnectionState state)
			:
			base(state)
		{ }
		/// <summary></summary>
		/// <param name="bytes"></param>
		/// <param name="state"></param>
		public ReadFileChunkResponse(byte[] bytes, FileSystemConnectionState state)
			:
			base(state)
		{
			_bytes = bytes;
		}
		/// <summary></summary>
		/// <param name="totalFileSize"></param>
		/// <param name="bytes"></param>
		/// <param name="state"></param>
		public ReadFileChunkResponse(long totalFileSize, byte[] bytes, FileSystemConnectionState state)
			:
			base(state)
		{
			_totalFileSize = totalFileSize;
			_bytes = bytes;
		}
		/// <summary></summary>
		/// <param name="ex"></param>
		/// <param name="state"></param>
		public ReadFileChunkResponse(Exception ex, FileSystemConnectionState state)
			:
			base(ex, state)
		{ }

		/// <summary></summary>
		/// <param name="format"></param>
		/// <returns></returns>
		public string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter hw = new HtmlWriter();
			hw.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "queryfile", false, HtmlUtility.Anchor(WcfFileSystemService.GetQueryHelpUrl(), "filesystem"), false));
			StringBuilder sb = null;
			byte[] readBytes = null;
			// _request is read before the IsOk test, so both branches need it set.
			bool overrideHtml = _request.OverrideHtml;

			if (IsOk)
			{
				string extension = Path.GetExtension(_request.FullName);
				// Only .htm or .html, matched case-sensitively, is emitted as raw markup, and only
				// with OverrideHtml off; everything else is escaped below.
				bool displayAsText = (extension.Equals(".htm") || extension.Equals(".html")) && false == overrideHtml;

				sb = new StringBuilder();
				hw.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
				hw.TableKeyValueRecord("File", FileSystemUtility.GetPathWithHtmlAnchors(_request.FullName));
				hw.TableKeyValueRecord("File-Read-Length", _request.ReadLength);
				hw.TableKeyValueRecord("File-Position", _request.FilePosition);
				hw.TableKeyValueRecord("File-Size", _totalFileSize);
				hw.TableKeyValueRecord("Last-Write-Time (UTC)", DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.DateTimeMinutes));
				hw.TableKeyValueRecord("Creation-Time (UTC)", DateTimeUtility.GetString(_creationTimeUtc, DateTimeUtility.Format.DateTimeMinutes));
				hw.TableKeyValueRecord("Is-Chunk-Compressed?", IsCompressed);
				hw.TableKeyValueRecord("Override-Html?", overrideHtml);
				if (_checkSum.HasValue)
				{
					hw.TableKeyValueRecord("Check-Sum", _checkSum.Value);
				}
				// sb starts as one character, Y or N, so a length of 1 later means no link has
				// opened the parenthesis yet.
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", IsLastChunk ? "Y" : "N");
				// The previous link steps back one read length, floored at 0: position 1000 with
				// length 4096 links to position 0.
				if (0 < _request.FilePosition)
				{
					sb.AppendFormat(
						CultureInfo.InvariantCulture,
						" ({0}",
						HtmlUtility.Anchor(
							WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength, Math.Max(0, _request.FilePosition - _request.ReadLength), overrideHtml),
							HtmlUtility.Bold("prev")));
				}
				if (false == IsLastChunk)
				{
					sb.AppendFormat(
						CultureInfo.InvariantCulture,
						"{0}{1}",
						1 == sb.Length ? " (" : ", ",
						HtmlUtility.Anchor(
							WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength, _request.FilePosition + _request.ReadLength, overrideHtml),
							HtmlUtility.Bold("next")));
				}
				// The parenthesis is closed only if a link was added, giving e.g. "N (prev,
				// next)".
				if (1 < sb.Length)
				{
					sb.Append(")");
				}
				hw.TableKeyValueRecord("Is-Last-Chunk?", sb.ToString());
				readBytes = GetBytesDecompressed();
				hw.TableKeyValueRecord("Byte-Count", BytesRead);
				// Bytes are decoded as UTF-8 after decompression; a missing buffer shows as a
				// non-breaking space.
				string bytes = null != readBytes ? Encoding.UTF8.GetString(readBytes) : "&nbsp;";
				if (false == displayAsText && null != readBytes)
				{
					bytes = bytes
						.Replace("<", "&lt;")
						.Replace(">", "&gt;")
						.Replace("\n", "<br/>")
						;
				}
				if (false == IsCompressed)
				{
					hw.TableKeyValueRecord("Bytes", bytes);
				}
				else
				{
					hw.TableKeyValueRecord("Byte-Count-Decompressed", null != readBytes ? readBytes.Length : 0);
					hw.TableKeyValueRecord("Bytes-Decompressed", bytes);
				}
				hw.TableEnd();
			}
			else
			{
				hw.Append(MonitorQuerySingleton.GetMonitorException(format, ExceptionObject));
			}

			hw.BodyEndHtmlEnd();
			return hw.ToString();
		}

		/// <summary></summary>
		/// <param name="flags"></param>
		/// <returns></returns>
		public bool GetChunkFlags(ChunkFlags flags)
		{
			// True when any of the given bits is set, so passing both flags asks whether either is
			// on.
			return 0 < (_flags & flags);
		}
		/// <summary></summary>
		/// <returns></returns>
		public byte[] GetBytesDecompressed()
		{
			if (IsCompressed)
			{
				return CompressionUtility.Decompress(_bytes);
			}
			return _bytes;
		}

		/// <summary></summary>
		public void ValidateCheckSum()
		{
			if (IsOk)
			{
				if (_checkSum.HasValue)
				{
					// The checksum is computed over the bytes as held, before any decompression; a
					// mismatch throws InvalidDataException.
					uint chunkCheckSum = WcfFileSystemService.CalculateCheckSum(_bytes);
					if (false == _checkSum.Value.Equals(chunkCheckSum))
					{
						throw new InvalidDataException(string.Format("Received checksum ({0}) != calculated checksum ({1})!", _checkSum.Value, chunkCheckSum));
					}
				}
			}
		}
		/// <summary></summary>
		/// <param name="flags"></param>
		/// <param name="add"></param>
		public void SetChunkFlags(ChunkFlags flags, bool add)
		{
			if (add)
			{
				_flags |= flags;
			}
			else
			{
				// Clears just the given bits: flags 3 with IsLastChunk (1) gives 3 - (3 & 1) = 2,
				// leaving IsCompressed set.
				_flags -= _flags & flags;
			}
		}
	}
}
