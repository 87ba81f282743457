/*
 * Carries one chunk of a file read back to a caller as a serializable data contract: the chunk
 * bytes, an optional checksum, file timestamps, the total file size and a flags byte marking
 * compression and the last chunk. WcfFileCacheData.Read fills it on the serving side; a receiver
 * can call ValidateCheckSum on the bytes as carried and then GetBytesDecompressed to get the raw
 * content. GetMonitorContent renders the chunk as an HTML report with prev/next paging links and
 * optional regex line filtering. That report reads the request it was built for, so Request must
 * be assigned first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using System.Text.RegularExpressions;

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    public class ReadFileChunkResponse : BaseResponse, IMonitorContent
    {
        /// <summary>
        /// Appended after every regex-matched row, so each match shows on its own line in both the
        /// HTML and the raw text.
        /// </summary>
        private const string HtmlLineBreak = @"<br/>";
        private static readonly string LineSeparator = HtmlLineBreak + Environment.NewLine;
        /// <summary>
        /// Splitting on "\n" alone leaves any "\r" at the end of a row, and it is shown as is.
        /// </summary>
        private static readonly string[] SplitSeparatorDefault = new[] { "\n" };
        /// <summary>
        /// Used for .htm/.html files, whose content is split on literal "&lt;br/&gt;" tags instead
        /// of newlines.
        /// </summary>
        private static readonly string[] SplitSeparatorDisplayHtml = new[] { HtmlLineBreak };

        /// <summary>
        /// Bits combine: a compressed final chunk has the value 3 (IsLastChunk | IsCompressed).
        /// </summary>
        [Flags]
        public enum ChunkFlags : int
        {
            None = 0,
            IsLastChunk = 1,
            IsCompressed = 2
        }

        private uint? _checkSum;
        private byte[] _bytes;
        private DateTime _creationTimeUtc;
        private DateTime _lastWriteTimeUtc;
        private ChunkFlags _flags;
        private long _totalFileSize;
        private ReadFileChunkRequest _request;

        public ReadFileChunkResponse()
        {
        }

        public ReadFileChunkResponse(FileSystemConnectionState state)
            : base(state)
        {
        }

        public ReadFileChunkResponse(byte[] bytes, FileSystemConnectionState state)
            : base(state)
        {
            _bytes = bytes;
        }

        public ReadFileChunkResponse(long totalFileSize, byte[] bytes, FileSystemConnectionState state)
            : base(state)
        {
            _totalFileSize = totalFileSize;
            _bytes = bytes;
        }

        public ReadFileChunkResponse(Exception ex, FileSystemConnectionState state)
            : base(ex, state)
        {
        }

        #region IMonitorContent Members

        /// <summary>
        /// Escapes only '&lt;' and '&gt;' and leaves '&amp;' alone. With handleLineBreaks, each
        /// "\n" becomes "&lt;br/&gt;", so "a&lt;b\nc" becomes "a&amp;lt;b&lt;br/&gt;c".
        /// </summary>
        private static string EncodeHtmlBrackets(string line, bool handleLineBreaks = false)
        {
            line = line.Replace("<", "&lt;").Replace(">", "&gt;");
            if (handleLineBreaks)
            {
                line = line.Replace("\n", HtmlLineBreak);
            }
            return line;
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, null, null);
        }

        /// <summary>
        /// Builds the report in this order: a title, then key/value rows for the file metadata and
        /// paging links, then an optional regex row and finally the content. The paging links carry
        /// regexPattern and overrideHtml along, so the filter stays in place while paging through
        /// the file. A failed response only renders its exception.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, string regexPattern, string lineSeparatorOverride = null)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "queryfile", false, HtmlUtility.Anchor(WcfFileSystemService.GetQueryHelpUrl(), "filesystem"), false));

            StringBuilder sb = null;
            byte[] bytes = null;

            // _request is read before the IsOk check, so Request must be set even on an error
            // response, or this line throws.
            bool overrideHtml = _request.OverrideHtml;

            if (IsOk)
            {
                string extension = Path.GetExtension(_request.FullName);
                // The extension compare is case-sensitive, so ".HTML" is treated as plain text.
                // overrideHtml forces escaped text display even for HTML files.
                bool isHtmlFile = (extension.Equals(".htm") || extension.Equals(".html")) && !overrideHtml;

                sb = new StringBuilder();

                htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
                htmlWriter.TableKeyValueRecord("File", FileSystemUtility.GetPathWithHtmlAnchors(_request.FullName));
                htmlWriter.TableKeyValueRecord("File-Read-Length", string.Format("{0:n0}", _request.ReadLength));
                htmlWriter.TableKeyValueRecord("File-Position", string.Format("{0:n0}", _request.FilePosition));
                htmlWriter.TableKeyValueRecord("File-Size", string.Format("{0:n0}", _totalFileSize));
                htmlWriter.TableKeyValueRecord("Last-Write-Time (UTC)", DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.BrowserSortableString));
                htmlWriter.TableKeyValueRecord("Creation-Time (UTC)", DateTimeUtility.GetString(_creationTimeUtc, DateTimeUtility.Format.BrowserSortableString));
                htmlWriter.TableKeyValueRecord("Is-Chunk-Compressed?", IsCompressed);
                htmlWriter.TableKeyValueRecord("Override-Html?", overrideHtml);
                if (_checkSum != null)
                {
                    htmlWriter.TableKeyValueRecord("Check-Sum", _checkSum.Value);
                }

                // sb starts with exactly one character ("Y" or "N"). The length checks below use
                // this to tell whether a link has already been added.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", IsLastChunk ? "Y" : "N");

                // The prev link steps back one read length, clamped at 0. For example, position
                // 4096 with length 1024 links to 3072, and position 500 with length 1024 links to
                // 0.
                if (0 < _request.FilePosition)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, " ({0}"
                        , HtmlUtility.Anchor(WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength, Math.Max(0, _request.FilePosition - _request.ReadLength), overrideHtml, regexPattern), HtmlUtility.Bold("prev")));
                }

                if (!IsLastChunk)
                {
                    // The separator is " (" when no prev link was added, else ", ". This gives "N
                    // (prev, next)", "N (next)" or "Y (prev)".
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}"
                        , (1 == sb.Length) ? " (" : ", "
                        , HtmlUtility.Anchor(WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength, _request.FilePosition + _request.ReadLength, overrideHtml, regexPattern), HtmlUtility.Bold("next")));
                }

                // The closing parenthesis is added only when at least one link follows the Y/N.
                if (1 < sb.Length)
                {
                    sb.Append(")");
                }

                htmlWriter.TableKeyValueRecord("Is-Last-Chunk?", sb.ToString());

                Regex regex = null;
                // An invalid pattern is reported in its own row with the exception message, and
                // regex stays null, so the content is shown unfiltered.
                if (!string.IsNullOrEmpty(regexPattern))
                {
                    try
                    {
                        regex = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        htmlWriter.TableKeyValueRecord("Regex", EncodeHtmlBrackets(regexPattern));
                    }
                    catch (Exception ex)
                    {
                        htmlWriter.TableKeyValueRecord("Regex (INVALID)", EncodeHtmlBrackets(regexPattern + " - " + Logger.GetExceptionMessage(ex, (string)null, false, false)));
                    }
                }

                bytes = GetBytesDecompressed();
                // BytesRead counts the bytes as carried, which are compressed when IsCompressed is
                // set. The decompressed count is shown separately below.
                htmlWriter.TableKeyValueRecord("Byte-Count", string.Format("{0:n0}", BytesRead));
                // "&nbsp;" keeps the table cell non-empty when the chunk has no bytes.
                string decoded = (bytes != null) ? UTF8Encoding.UTF8.GetString(bytes) : @"&nbsp;";
                if (bytes != null)
                {
                    if (regex != null)
                    {
                        bool overrideLineSeparator = !string.IsNullOrEmpty(lineSeparatorOverride);
                        if (overrideLineSeparator)
                        {
                            htmlWriter.TableKeyValueRecord("Line-Separator-Override", EncodeHtmlBrackets(lineSeparatorOverride));
                        }

                        // A caller-supplied separator takes precedence. Otherwise HTML files split
                        // on "<br/>" and all other files split on "\n".
                        string[] splitSeparators = overrideLineSeparator
                            ? new[] { lineSeparatorOverride }
                            : (!isHtmlFile ? SplitSeparatorDefault : SplitSeparatorDisplayHtml);

                        // RemoveEmptyEntries drops blank segments, so row numbers count non-empty
                        // segments and not file lines: "a\n\nb" yields ["a","b"], and "b" is
                        // numbered 2.
                        string[] split = decoded.Split(splitSeparators, StringSplitOptions.RemoveEmptyEntries);
                        int splitCount = split.Length;

                        int matchCount = 0;
                        StringBuilder matchedBuilder = new StringBuilder(decoded.Length);
                        for (int i = 0; i < splitCount; i++)
                        {
                            string row = split[i];
                            if (regex.Match(row).Success)
                            {
                                // With a separator override, a row can still contain "\n", which
                                // is converted to "<br/>" here.
                                row = EncodeHtmlBrackets(row, overrideLineSeparator);
                                // Each matched row is prefixed with its segment number and then
                                // the running match count, so "7 [2]" means the 7th segment is the
                                // 2nd match.
                                matchedBuilder
                                    .Append(string.Format("{0} <b>[{1}</i>]</b> ", i + 1, ++matchCount))
                                    .Append(row)
                                    .Append(LineSeparator);
                            }
                        }

                        decoded = matchedBuilder.ToString();
                        htmlWriter.TableKeyValueRecord("Regex-Matches", string.Format("{0:n0}", matchCount));
                    }
                    else if (!isHtmlFile)
                    {
                        // Without a regex, plain text is escaped and its newlines become breaks.
                        // HTML file content is left raw so the browser renders it.
                        decoded = EncodeHtmlBrackets(decoded, true);
                    }
                }

                // The same decoded text is shown under a different label when the chunk was
                // compressed, next to its decompressed byte count.
                if (!IsCompressed)
                {
                    htmlWriter.TableKeyValueRecord("Bytes", decoded);
                }
                else
                {
                    htmlWriter.TableKeyValueRecord("Byte-Count-Decompressed", string.Format("{0:n0}", (bytes != null) ? bytes.Length : 0));
                    htmlWriter.TableKeyValueRecord("Bytes-Decompressed", decoded);
                }
                htmlWriter.TableEnd();
            }
            else
            {
                htmlWriter.Append(MonitorQuerySingleton.GetMonitorException(format, ExceptionObject));
            }

            htmlWriter.BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }
        #endregion IMonitorContent Members

        /// <summary>
        /// Returns true if any of the given bits is set. Passing IsLastChunk | IsCompressed returns
        /// true when either is set.
        /// </summary>
        public bool GetChunkFlags(ChunkFlags flags)
        {
            return (0 < (_flags & flags));
        }

        /// <summary>
        /// Returns the stored array itself when the chunk is not compressed. Otherwise it returns a
        /// decompressed result from CompressionUtility.
        /// </summary>
        public byte[] GetBytesDecompressed()
        {
            if (IsCompressed)
            {
                return MivoRia.Common.Core.IO.CompressionUtility.Decompress(_bytes);
            }
            return _bytes;
        }

        /// <summary>
        /// Runs only on a successful response that carries a checksum. It hashes _bytes as carried,
        /// before decompression, which matches Read, where the checksum is computed after
        /// compression. A mismatch throws InvalidDataException.
        /// </summary>
        public void ValidateCheckSum()
        {
            if (IsOk && (_checkSum != null))
            {
                uint calculatedCheckSum = WcfFileSystemService.CalculateCheckSum(_bytes);
                if (!_checkSum.Value.Equals(calculatedCheckSum))
                {
                    throw new InvalidDataException(string.Format("Received checksum ({0}) != calculated checksum ({1})!", _checkSum.Value, calculatedCheckSum));
                }
            }
        }

        /// <summary>
        /// Removal subtracts only the bits that are actually set, which makes it a clear. With
        /// _flags = 3, removing 1 gives 3 - (3 &amp; 1) = 2, and removing 1 again gives 2 - 0 = 2.
        /// </summary>
        public void SetChunkFlags(ChunkFlags flags, bool add)
        {
            if (add)
            {
                _flags |= flags;
            }
            else
            {
                _flags -= (_flags & flags);
            }
        }

        [DataMember]
        public byte[] Bytes { get { return _bytes; } set { _bytes = value; } }

        public int BytesRead { get { return (_bytes != null) ? _bytes.Length : 0; } }

        [DataMember]
        public uint? CheckSum { get { return _checkSum; } set { _checkSum = value; } }

        [DataMember]
        public DateTime CreationTimeUtc { get { return _creationTimeUtc; } set { _creationTimeUtc = value; } }

        public ChunkFlags Flags { get { return _flags; } set { _flags = value; } }

        /// <summary>
        /// Flags is not a DataMember, so the flags travel as this single byte. The cast keeps the
        /// low 8 bits, which hold every defined flag.
        /// </summary>
        [DataMember]
        public byte FlagsByte { get { return (byte)_flags; } set { _flags = (ChunkFlags)value; } }

        public bool IsCompressed { get { return GetChunkFlags(ChunkFlags.IsCompressed); } set { SetChunkFlags(ChunkFlags.IsCompressed, value); } }

        public bool IsLastChunk { get { return GetChunkFlags(ChunkFlags.IsLastChunk); } set { SetChunkFlags(ChunkFlags.IsLastChunk, value); } }

        [DataMember]
        public DateTime LastWriteTimeUtc { get { return _lastWriteTimeUtc; } set { _lastWriteTimeUtc = value; } }

        /// <summary>
        /// Internal and not a DataMember, so it is not serialized. It must be assigned locally
        /// before GetMonitorContent runs.
        /// </summary>
        internal ReadFileChunkRequest Request { get { return _request; } set { _request = value; } }

        [DataMember]
        public long TotalFileSize { get { return _totalFileSize; } set { _totalFileSize = value; } }
    }
}
