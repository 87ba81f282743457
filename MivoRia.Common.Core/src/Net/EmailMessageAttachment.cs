/*
 * Models an email attachment as a file name, a content type and raw content bytes. Content can be
 * given as bytes or as a string, which is UTF-8 encoded. The record can be written to and read
 * from a binary stream, shown as a CSV or HTML monitor row, compared with another attachment and
 * filled with random values. Write and Read must keep the same field order: base data, file name,
 * content type, content, then an end-of-record marker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Net
{
    public class EmailMessageAttachment : BaseVersionedData, IEquatable<EmailMessageAttachment>, IRandomize
    {
        #region Constants

        /// <summary>
        /// Returned by CurrentVersion and used as the default for the randomized version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "EmailMessageAttachment.Version";

        public const string RandomizeContentKey = "EmailMessageAttachment.Content";

        public const string RandomizeContentTypeKey = "EmailMessageAttachment.ContentType";

        public const string RandomizeFileNameKey = "EmailMessageAttachment.FileName";

        #endregion

        #region Randomize parameters

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomize draws content as a string and then UTF-8 encodes it into bytes.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContent = new EnglishStringRandomizeParameter(RandomizeContentKey, RandomizeStringCase.AnyWithSpaces, 10, 1000);

        private static readonly RandomizeParameter RandomizeContentType = new EnglishStringRandomizeParameter(RandomizeContentTypeKey, RandomizeStringCase.AnyWithSpaces, 8, 24);

        private static readonly RandomizeParameter RandomizeFileName = new EnglishStringRandomizeParameter(RandomizeFileNameKey, RandomizeStringCase.AnyWithSpaces, 8, 24);

        #endregion

        #region Member variables

        private byte[] _content;
        private string _contentType;
        private string _fileName;

        #endregion

        #region Properties

        public byte[] Content
        {
            get { return _content; }
            set
            {
                // Only null is rejected; an empty array is accepted and gives ContentLength 0.
                if (value == null)
                {
                    throw new ArgumentException("The '" + RandomizeContentKey + "' property must not be set to a null value.");
                }
                else
                {
                    _content = value;
                }
            }
        }

        /// <summary>
        /// returns the length of the content byte array, does not include attributes or other info.
        /// returns 0, if _content is null.
        /// </summary>
        public int ContentLength
        {
            // A default-constructed instance never assigns _content, so this reports 0 instead of
            // failing.
            get { return _content != null ? _content.Length : 0; }
        }

        public string FileName
        {
            get { return _fileName; }
            // File name and content type go through ConfigParameter.SetMember with a maximum
            // length (1024 here, 255 for content type) and option flags, instead of being assigned
            // directly.
            set { ConfigParameter.SetMember(ref _fileName, value, 1024, RandomizeFileNameKey, ConfigParameter.SetMemberOptions.Log); }
        }

        public string ContentType
        {
            get { return _contentType; }
            set
            {
                ConfigParameter.SetMember(ref _contentType, value, 255, RandomizeContentTypeKey,
                                                       ConfigParameter.SetMemberOptions.Log |
                                                       ConfigParameter.SetMemberOptions.ForceToLower);
            }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Leaves all three fields null; ContentLength then reports 0, and Equals treats the
        /// content as empty.
        /// </summary>
        public EmailMessageAttachment()
        {
        }

        /// <summary>
        /// converts content into byte[] via UTF8 encoding
        /// </summary>
        public EmailMessageAttachment(string fileName, string contentType, string content) : this(fileName, contentType, content != null ? Encoding.UTF8.GetBytes(content) : null)
        {
        }

        /// <summary>
        /// Properties are assigned in order, so a null content throws only after file name and
        /// content type are set. The string overload forwards a null string as a null array, which
        /// also throws here.
        /// </summary>
        public EmailMessageAttachment(string fileName, string contentType, byte[] content)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
        }

        #endregion

        #region IRandomize

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region File i/o

        public override void Write(BinaryWriter writer)
        {
            // Base data goes first; Read must consume fields in exactly this order and with the
            // matching helper variants, or later fields are misread.
            base.Write(writer);
            BinaryFileUtility.WriteVarString2(writer, _fileName);
            BinaryFileUtility.WriteVarString1(writer, _contentType);
            BinaryFileUtility.WriteVarBinary4(writer, _content);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Mirrors Write, reading each field back into its backing field without going through
            // the property setters.
            BinaryFileUtility.ReadVarString2(reader, ref _fileName);
            BinaryFileUtility.ReadVarString1(reader, ref _contentType);
            BinaryFileUtility.ReadVarBinary4(reader, ref _content, true);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            if (format != MonitorFormat.Html)
            {
                // The CSV header names the third column Content, but GetMonitorContent writes the
                // content length there.
                return "File-Name,Content-Type,Content" + Environment.NewLine;
            }
            var w = new HtmlWriter();
            // The header opens the table, and each GetMonitorContent call adds one row beneath it.
            w.Table().Tr().Th("File-Name").Th("Content-Type").Th("Content-Length").TrEnd();
            return w.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            if (format != MonitorFormat.Html)
            {
                // InvariantCulture keeps the length formatting independent of the current culture;
                // null content is written as 0.
                return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}{3}", _fileName, _contentType, _content != null ? _content.Length : 0, Environment.NewLine);
            }
            var w = new HtmlWriter();
            w.Tr().Td(_fileName).Td(_contentType).Td(_content != null ? _content.Length : 0).TrEnd();
            return w.ToString();
        }

        public bool Equals(EmailMessageAttachment other)
        {
            // Lengths are compared first, so when both are 0 (including null content) no decoding
            // is attempted. Otherwise both arrays are decoded as UTF-8 and compared as text, not
            // byte by byte.
            return base.Equals(other) && string.Equals(_fileName, other._fileName) &&
                string.Equals(_contentType, other._contentType) && ContentLength.Equals(other.ContentLength) && (ContentLength == 0 || string.Equals(Encoding.UTF8.GetString(_content), Encoding.UTF8.GetString(other._content)));
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is set from the parameters first, before the properties that use
            // length-checked setters.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            FileName = RandomizeUtility.RandomString(parameters, RandomizeFileName);
            ContentType = RandomizeUtility.RandomString(parameters, RandomizeContentType);
            // A null random string is replaced by an empty one, so the Content setter gets an
            // empty array and does not throw.
            string content = RandomizeUtility.RandomString(parameters, RandomizeContent) ?? string.Empty;
            Content = Encoding.UTF8.GetBytes(content);
        }

        #endregion
    }
}
