using System.Globalization;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Base class for all custom implementation of the "TextFile" object that are specific to a custom read/write object.
    /// </summary>
    /// <typeparam name="THeader">
    /// The custom implementation of the <see cref="ITextReaderWriter"/> object returned by the <see cref="TextFile.Header"/>
    /// property.
    /// </typeparam>
    /// <typeparam name="TData">
    /// The custom implementation of the <see cref="ITextReaderWriter"/> object returned by the <see cref="TextFile.Data"/>
    /// property.
    /// </typeparam>
    public class TextFile<THeader, TData> : TextFile where THeader : class, ITextReaderWriter
        where TData : class, ITextReaderWriter
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class.
        /// </summary>
        /// <remarks>
        /// The record separator is set to Windows CRLF, while the field separator and the field escaper are set to 
        /// comma and double-quote respectively.
        /// </remarks>
        public TextFile()
            : this(null, false, null, null, "\r\n", ',', '\"')
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified
        /// file/directory name.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <remarks>
        /// The record separator is set to Windows CRLF, while the field separator and the field escaper are set to
        /// comma and double-quote respectively.
        /// </remarks>
        public TextFile(string name)
            : this(name, false, null, null, "\r\n", ',', '\"')
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified 
        /// file/directory name and compression state.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <param name="isCompressed">true if the text file is compressed; false otherwise.</param>
        /// <remarks>
        /// The record separator is set to Windows CRLF, while the field separator and the field escaper are set to
        /// comma and double-quote respectively.
        /// </remarks>
        public TextFile(string name, bool isCompressed)
            : this(name, isCompressed, null, null, "\r\n", ',', '\"')
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified 
        /// file/directory name, compression state and the object the <see cref="TextFile.Data"/> property will be set to.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <param name="isCompressed">true if the text file is compressed; false otherwise.</param>
        /// <param name="data">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Data"/> property gets set to.
        /// </param>
        /// <remarks>
        /// The record separator is set to Windows CRLF, while the field separator and the field escaper are set to
        /// comma and double-quote respectively.
        /// </remarks>
        public TextFile(string name, bool isCompressed, TData data)
            : this(name, isCompressed, data, null, "\r\n", ',', '\"')
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified 
        /// file/directory name, compression state, the object the <see cref="TextFile.Data"/> property will be set to and the object
        /// the <see cref="TextFile.Header"/> property will be set to.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <param name="isCompressed">true if the text file is compressed; false otherwise.</param>
        /// <param name="data">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Data"/> property gets set to.
        /// </param>
        /// <param name="header">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Header"/> property gets set to.
        /// </param>
        /// <remarks>
        /// The record separator is set to Windows CRLF, while the field separator and the field escaper are set to
        /// comma and double-quote respectively.
        /// </remarks>
        public TextFile(string name, bool isCompressed, TData data, THeader header)
            : this(name, isCompressed, data, header, "\r\n", ',', '\"')
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified textfile properties.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <param name="isCompressed">true if the text file is compressed; false otherwise.</param>
        /// <param name="data">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Data"/> property gets set to.
        /// </param>
        /// <param name="recordSeparator">The string chanracter that separate two records in this file.</param>
        /// <param name="fieldSeparator">The string character that separate two fields in the same record.</param>
        /// <param name="fieldEscaper">
        /// The string that escapes the <see cref="TextFile.FieldSeparator"/> when the field should contain the record separator
        /// </param>
        public TextFile(string name, bool isCompressed, TData data, string recordSeparator, char fieldSeparator,
            char fieldEscaper) : this(name, isCompressed, data, null, recordSeparator, fieldSeparator, fieldEscaper)
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="TextFile{THeader,TData}"/> class with the specified textfile properties 
        /// and header.
        /// </summary>
        /// <param name="name">The string that contains the file or directory name.</param>
        /// <param name="isCompressed">true if the text file is compressed; false otherwise.</param>
        /// <param name="data">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Data"/> property gets set to.
        /// </param>
        /// <param name="header">
        /// The <see cref="ITextReader"/> or <see cref="ITextWriter"/> object the <see cref="TextFile.Header"/> property gets set to.
        /// </param>
        /// <param name="recordSeparator">The string chanracter that separate two records in this file.</param>
        /// <param name="fieldSeparator">The string character that separate two fields in the same record.</param>
        /// <param name="fieldEscaper">
        /// The string that escapes the <see cref="TextFile.FieldSeparator"/> when the field should contain the record 
        /// separator
        /// </param>
        public TextFile(string name, bool isCompressed, TData data, THeader header, string recordSeparator, char fieldSeparator,
            char fieldEscaper) : base(name, isCompressed, data, header)
        {
            // The separators and escaper are stored only after the base constructor has run, so
            // anything the base constructor does cannot see these values yet.
            RecordSeparator = recordSeparator;
            FieldEscaper = fieldEscaper;
            FieldSeparator = fieldSeparator;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the object currently set up as the <see cref="TextFile{THeader,TData}.Data"/> property as a 
        /// <typeparamref name="TData"/> object.
        /// </summary>
        public TData DataObject
        {
            // The cast throws InvalidCastException if the base Data holds something other than
            // TData; the Data setter here is meant to keep that from happening.
            get { return (TData)Data; }
        }

        /// <summary>
        /// Gets the object currently set up as the <see cref="TextFile{THeader,TData}.Header"/> property as a 
        /// <typeparamref name="THeader"/> object.
        /// </summary>
        public THeader HeaderObject
        {
            // The Header setter accepts any ITextReaderWriter rather than only THeader, so this
            // cast can throw InvalidCastException when another implementation was assigned.
            get { return (THeader)Header; }
        }

        /// <summary>
        /// Gets or sets the object as which the text file is going to be read from/written to.
        /// </summary>
        public override object Data
        {
            get
            {
                // Reads pass straight through; the type rule is kept only on assignment.
                return base.Data;
            }

            set
            {
                // Null is always accepted and clears Data; any non-null value must be a TData or a
                // TextFileException is thrown.
                if (value is null)
                    base.Data = null;

                else if (value is TData)
                    base.Data = value;

                else
                    throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                        "The 'TextFile<{0},{1}>.Data' property must be set to a '{1}' object.",
                        typeof(THeader).Name, typeof(TData).Name));
            }
        }

        /// <summary>
        /// Gets or sets the header object as which the text file is going to be read from/written to.
        /// </summary>
        public override object Header
        {
            get
            {
                return base.Header;
            }

            set
            {
                // Null clears the header; any ITextReaderWriter is accepted, which is a looser
                // check than the one Data applies.
                if (value is null)
                    base.Header = null;

                else if (value is ITextReaderWriter)
                    base.Header = value;

                else
                    throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                        "The 'TextFile<{0},{1}>.Data' property must be set to a '{0}' object.",
                        typeof(THeader).Name, typeof(TData).Name));
            }
        }

        #endregion Properties

        /// <summary>
        /// Reads the parsed content of the text file from and instance of a custom <see cref="ITextReader"/> object.
        /// </summary>
        /// <param name="data">
        /// The <see cref="ITextReader"/> object the data gets initialized with.
        /// </param>
        /// <returns>
        /// true if the text content from the text file was read successfully; false if the file could not be found.
        /// </returns>
        /// <exception cref="TextFileException">
        /// This method gets called with a <see cref="ITextReader"/> object of a type different from the instance of the
        /// <see cref="ITextReader"/> interface that was set as the <see cref="Data"/> property of this object.
        /// </exception>
        public override bool ReadData(ITextReader data)
        {
            // A null argument is not a TData, so passing null throws TextFileException rather than
            // reaching the base class.
            if (data is TData)
                return base.ReadData(data);

            throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                "The 'TextFile<{0},{1}>.ReadData' method only accepts input coming from a '{1}' object.",
                typeof(THeader).Name, typeof(TData).Name));
        }

        /// <summary>
        /// Reads the parsed content of the text file from and instance of a custom <see cref="ITextReader"/> object.
        /// </summary>
        /// <param name="data">
        /// The <see cref="ITextReader"/> object the data gets initialized with.
        /// </param>
        /// <returns>
        /// true if the text content from the text file was read successfully; false if the file could not be found.
        /// </returns>
        /// <exception cref="TextFileException">
        /// This method gets called with a <see cref="ITextReader"/> object of a type different from the instance of the
        /// <see cref="ITextReader"/> interface that was set as the <see cref="Data"/> property of this object.
        /// </exception>
        public virtual bool ReadData(TData data)
        {
            // This typed overload skips the runtime type check because the compiler already
            // guarantees a TData.
            return base.ReadData(data);
        }

        /// <summary>
        /// Writes the parsed content in the text file from an instance of a custom <see cref="ITextWriter"/> object.
        /// </summary>
        /// <param name="data">
        /// The <see cref="ITextWriter"/> object the data gets list out from.
        /// </param>
        /// <exception cref="TextFileException">
        /// This method gets called with a <see cref="ITextWriter"/> object of a type different from the instance of the
        /// <see cref="ITextWriter"/> interface that was set as the <see cref="Data"/> property of this object.
        /// </exception>
        public override void WriteData(ITextWriter data)
        {
            // As with ReadData, null or any type other than TData throws TextFileException instead
            // of writing.
            if (data is TData)
                base.WriteData(data);

            else
                throw new TextFileException(string.Format(CultureInfo.InvariantCulture,
                    "The 'TextFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.",
                    typeof(THeader).Name, typeof(TData).Name));
        }

        /// <summary>
        /// Writes the parsed content in the text file from an instance of a custom <see cref="ITextWriter"/> object.
        /// </summary>
        /// <param name="data">
        /// The <see cref="ITextWriter"/> object the data gets list out from.
        /// </param>
        /// <exception cref="TextFileException">
        /// This method gets called with a <see cref="ITextWriter"/> object of a type different from the instance of the
        /// <see cref="ITextWriter"/> interface that was set as the <see cref="Data"/> property of this object.
        /// </exception>
        public virtual void WriteData(TData data)
        {
            // Overload resolution picks this method when the static type is TData, so the runtime
            // check is bypassed.
            base.WriteData(data); 
        }
    }
}
