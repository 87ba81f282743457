using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.Net
{
    /// <summary>
    /// A class representing a file that can be attached to an email message.
    /// </summary>
    public class EmailMessageAttachment : BaseVersionedData, IEquatable<EmailMessageAttachment>, IRandomize
    {
        #region Constants

        /// <summary>
        /// The current version of this object.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// The randomizer key for the version.
        /// </summary>
        public const string RandomizeVersionKey = "EmailMessageAttachment.Version";

        /// <summary>
        /// The randomizer key for the content.
        /// </summary>
        public const string RandomizeContentKey = "EmailMessageAttachment.Content";

        /// <summary>
        /// The randomizer key for the content type.
        /// </summary>
        public const string RandomizeContentTypeKey = "EmailMessageAttachment.ContentType";

        /// <summary>
        /// The randomizer key for the file-name.
        /// </summary>
        public const string RandomizeFileNameKey = "EmailMessageAttachment.FileName";

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the randomizer parameters specific to a version of this class.
        /// </summary>
        /// <param name="version">The version of the randomizer parameters to get.</param>
        /// <param name="parameters">
        /// A dictionary of parameters to get the version-specific parameters from. If this value is null, then the default parameters are a
        /// re-used.
        /// </param>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to the shared helper, using this class's current version and version key
            // to pick the parameters.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Gets or sets the content or attachment.
        /// </summary>
        public byte[] Content
        {
            get { return _content; }

            set
            {
                // Null is rejected, so once a value has been set, _content is never null again.
                // The default constructor leaves it null, though, which is why ContentLength and
                // the monitor output still guard against it.
                if (value != null)
                    _content = value;
                else
                    throw new ArgumentException("The '" + RandomizeContentKey + "' property must not be set to a null value.");
            }
        }

        private byte[] _content;

        /// <summary>
        /// Gets the length of the content of the attachment.
        /// </summary>
        public int ContentLength
        {
            get
            {
                // Gives 0 both for a never-set field and for an empty array.
                return _content != null ? _content.Length : 0;
            }
        }

        /// <summary>
        /// Gets or sets the file-name of the attachment.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }

            // 1024 is the maximum length passed to SetMember for the file name.
            set { ConfigParameter.SetMember(ref _fileName, value, 1024, RandomizeFileNameKey, ConfigParameter.SetMemberOptions.Log); }
        }

        private String _fileName;

        /// <summary>
        /// Gets or sets the content-type of the attachment.
        /// </summary>
        public string ContentType
        {
            get { return _contentType; }

            set
            {
                // The content type is lower-cased on every set, so the random and constructor
                // values are stored lower-case. 255 is the maximum length passed to SetMember.
                ConfigParameter.SetMember(ref _contentType, value, 255, RandomizeContentTypeKey,
                    ConfigParameter.SetMemberOptions.Log | ConfigParameter.SetMemberOptions.ForceToLower);
            }
        }

        private string _contentType;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Construction Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailMessageAttachment()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">The name of the file being attached to the message.</param>
        /// <param name="contentType">The content-type of the attachment.</param>
        /// <param name="content">The content of the attachment.</param>
        public EmailMessageAttachment(string fileName, string contentType, string content)
            : this(fileName, contentType, content != null ? Encoding.UTF8.GetBytes(content) : null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">The name of the file being attached to the message.</param>
        /// <param name="contentType">The content-type of the attachment.</param>
        /// <param name="content">The content of the attachment.</param>
        public EmailMessageAttachment(string fileName, string contentType, byte[] content)
        {
            // ReSharper disable ExceptionNotDocumented
            FileName = fileName;
            // The content is set last. A null content throws after the names are already assigned.
            ContentType = contentType;
            Content = content;
            // ReSharper restore ExceptionNotDocumented
        }

        #endregion

        #region Writer Methods

        /// <summary>
        /// Writes the contents of this object to the given writer.
        /// </summary>
        /// <param name="writer">The BinaryWriter used to write data.</param>
        public override void Write(BinaryWriter writer)
        {
            // The base writes its part first and Read consumes it in the same place, so these four
            // calls must stay in the same order and use the same length widths as the reads below.
            // Read takes no branch on version, so any change to this layout applies to every
            // stored record.
            base.Write(writer);
            BinaryFileUtility.WriteVarString2(writer, _fileName);
            BinaryFileUtility.WriteVarString1(writer, _contentType);
            BinaryFileUtility.WriteVarBinary4(writer, _content);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        //--------------------------------------------------------------------------

        /// <summary>
        /// Reads the contents for this object from the given reader.
        /// </summary>
        /// <param name="reader">The BinaryReader used to read the data.</param>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write step for step. The fields are read straight into the backing fields,
            // bypassing the property setters, so a stored content type is kept exactly as it was
            // written and is not lower-cased or length-checked again.
            base.Read(reader);
            BinaryFileUtility.ReadVarString2(reader, ref _fileName);
            BinaryFileUtility.ReadVarString1(reader, ref _contentType);
            BinaryFileUtility.ReadVarBinary4(reader, ref _content, true);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IDataFile Methods

        /// <summary>
        /// Gets the HTML monitor line of this data object.
        /// </summary>
        /// <param name="format">The monitor format.</param>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // The HTML header opens the table and the header row. GetMonitorContent emits rows
            // only.
            if (format == MonitorFormat.Html)
            {
                HtmlWriter html = new HtmlWriter();
                html.Table().Tr();
                html.Th("File-Name");
                html.Th("Content-Type");
                html.Th("Content-Length");
                return html.TrEnd().ToString();
            }
            else
                return "File-Name,Content-Type,Content" + Environment.NewLine;
        }

        /// <summary>
        /// Gets the HTML monitor line of this data object.
        /// </summary>
        /// <param name="format">The monitor format.</param>
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Only the length of the content is shown, never the bytes themselves, in both the
            // HTML and the CSV forms.
            if (format == MonitorFormat.Html)
            {
                HtmlWriter html = new HtmlWriter();
                html.Tr();
                html.Td(_fileName);
                html.Td(_contentType);
                html.Td(_content != null ? _content.Length : 0);
                return html.TrEnd().ToString();
            }
            else
                return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2}{3}", _fileName, _contentType, _content != null ? _content.Length : 0, Environment.NewLine);
        }

        #endregion

        #region IEquatable Methods

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(EmailMessageAttachment other)
        {
            // Content is compared by its UTF-8 decoded text, not byte by byte. Lengths are
            // compared first, and the zero-length case short-circuits, so a null _content is never
            // passed to GetString. A null and an empty array count as equal, since both have
            // length 0.
            return base.Equals(other)
                && String.Equals(_fileName, other._fileName)
                && String.Equals(_contentType, other._contentType)
                && (ContentLength.Equals(other.ContentLength) && (ContentLength == 0 || String.Equals(Encoding.UTF8.GetString(_content), Encoding.UTF8.GetString(other._content))));
        }

        #endregion

        #region Randomizer Methods

        /// <summary>
        /// Random content is 10 to 1000 English characters. File names and content types are 8 to
        /// 24 characters, with spaces allowed.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        private static readonly RandomizeParameter RandomizeContent = new EnglishStringRandomizeParameter(RandomizeContentKey, RandomizeStringCase.AnyWithSpaces, 10, 1000);

        private static readonly RandomizeParameter RandomizeContentType = new EnglishStringRandomizeParameter(RandomizeContentTypeKey, RandomizeStringCase.AnyWithSpaces, 8, 24);

        private static readonly RandomizeParameter RandomizeFileName = new EnglishStringRandomizeParameter(RandomizeFileNameKey, RandomizeStringCase.AnyWithSpaces, 8, 24);

        /// <summary>
        /// Initializes this object randomly with the given parameters.
        /// </summary>
        /// <param name="parameters">
        /// A dictionary of the properties to randomize for this object. The dictionary key is usually equal to the name of a member or
        /// property on this object. If an item with a given key is not found in the dictionary, then default randomizer values are used.
        /// </param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // ReSharper disable ExceptionNotDocumented
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            FileName = RandomizeUtility.RandomString(parameters, RandomizeFileName);
            ContentType = RandomizeUtility.RandomString(parameters, RandomizeContentType);
            // RandomString may hand back null; falling back to an empty string keeps the Content
            // setter from throwing.
            var content = RandomizeUtility.RandomString(parameters, RandomizeContent) ?? String.Empty;
            Content = Encoding.UTF8.GetBytes(content);
            // ReSharper restore ExceptionNotDocumented
        }

        #endregion
    }
}
