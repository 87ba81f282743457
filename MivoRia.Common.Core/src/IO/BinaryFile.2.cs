using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    ///     The default <see langword="exception" /> thrown by the <see cref="BinaryFile{THeader,TData}"/> and 
    ///     <see cref="BinaryFile" /> classes.
    /// </summary>
    [Serializable]
    public class BinaryFileException : BaseFileException
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFileException" /> class.
        /// </summary>
        public BinaryFileException() : base()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFileException" /> class with a specified error message.
        /// </summary>
        /// 
        /// <param name="msg">
        ///     The message that describes the error. 
        /// </param>
        public BinaryFileException(string msg) : base(msg)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFileException" /> class with a specified error message and a 
        ///     reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// 
        /// <param name="msg">
        ///     The error message that explains the reason for the exception. 
        /// </param>
        /// 
        /// <param name="innerEx">
        ///     The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no 
        ///     inner exception is specified. 
        /// </param>
        public BinaryFileException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFileException" /> class with serialized data.
        /// </summary>
        /// 
        /// <param name="info">
        ///     The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being 
        ///     thrown. 
        /// </param>
        /// 
        /// <param name="context">
        ///     The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or 
        ///     destination. 
        /// </param>
        protected BinaryFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        #endregion
    }

    /// <summary>
    ///     Strongly typed <see cref="BinaryFile" /> type.
    /// </summary>
    /// 
    /// <typeparam name="THeader">
    ///     Type of header object to read.
    /// </typeparam>
    /// 
    /// <typeparam name="TData">
    ///     Type of data object to read.
    /// </typeparam>
    /// 
    /// <remarks>
    ///     <para>
    ///         This class derives from the <see cref="BinaryFile" /> class, see notes and comments detailed in that documentation for 
    ///         implementation information.
    ///     </para>
    /// </remarks>
    public class BinaryFile<THeader, TData> : BinaryFile where THeader : IBinaryReaderWriter where TData : IBinaryReaderWriter
    {
        #region Properties
        
        /// <summary>
        ///     Strongly typed access to the <see cref="BinaryFile.Data" /> property.
        /// </summary>
        public new TData DataObject
        {
            get
            {
                // The overridden Data setter only lets a TData or null through, so this cast holds
                // for anything stored through that setter. A null becomes null when TData is a
                // reference type. When TData is a value type, a null throws a
                // NullReferenceException instead of a BinaryFileException.
                return (TData) Data;
            }
        }

        /// <summary>
        ///     Strongly typed access to the <see cref="BinaryFile.Header" /> property.
        /// </summary>
        public new THeader HeaderObject
        {
            get
            {
                // This relies on the same guarantee from the overridden Header setter: only a
                // THeader or null gets stored, so the cast fails only on null with a value-type
                // THeader.
                return (THeader) Header;
            }
        }
        #endregion

        #region Overridden Properties

        /// <summary>
        ///     Access to the <see cref="BinaryFile.Data" /> property. Access to the property is only allowed if the data object 
        ///     being set to or retrieved is a <typeparamref name="TData" /> object or is <see langword="null" /> (Nothing in 
        ///     Visual Basic).
        /// </summary>
        /// 
        /// <exception cref="BinaryFileException">
        ///     The data object being set to this property is not a <typeparamref name="TData" /> object or <see langword="null" />
        ///     (Nothing in Visual Basic).
        /// </exception>
        public override Object Data
        {
            get
            {
                // This getter adds no check. The typed guarantee comes from the setter below.
                return base.Data;
            }

            set
            {
                // Null is always accepted and clears the data object. Only non-null values are
                // type-checked.
                if (value != null)
                {
                    // The is test also accepts boxed value types and subclasses of TData. Anything
                    // else leaves the current data object unchanged and throws.
                    if (value is TData)
                    {
                        base.Data = value;
                    }
                    else
                    {
                        // Exception
                        throw new BinaryFileException(String.Format(CultureInfo.InvariantCulture, 
                            "The 'BinaryFile<{0},{1}>.Data' property must be set to a '{1}' object.", typeof(THeader).Name, 
                            typeof(TData).Name));
                    }
                }
                else
                {
                    // Null is stored explicitly, so clearing the data never goes through the type
                    // test.
                    base.Data = null;
                }
            }
        }

        /// <summary>
        ///     Access to the <see cref="BinaryFile.Header" /> property. Access to the property is only allowed if the header 
        ///     object being set to or retrieved is a <typeparamref name="THeader" /> object or <see langword="null" /> (Nothing in 
        ///     Visual Basic).
        /// </summary>
        /// 
        /// <exception cref="BinaryFileException">
        ///     The header object being set to this property is not a <typeparamref name="THeader" /> object or <see 
        ///     langword="null" /> (Nothing in Visual Basic).
        /// </exception>
        public override Object Header
        {
            get
            {
                // This getter adds no check. The typed guarantee comes from the setter below.
                return base.Header;
            }

            set
            {
                // Null is always accepted and clears the header. Only non-null values must be a
                // THeader.
                if (value != null)
                {
                    // A value of the wrong type throws before base.Header is touched, so the
                    // previous header stays in place.
                    if (value is THeader)
                    {
                        base.Header = value;
                    }
                    else
                    {
                        // Exception
                        throw new BinaryFileException(String.Format(CultureInfo.InvariantCulture, 
                            "The 'BinaryFile<{0},{1}>.Header' property must be set to a '{0}' object.", typeof(THeader).Name,
                            typeof(TData).Name));
                    }
                }
                else
                {
                    // Null is stored explicitly, so clearing the header never goes through the
                    // type test.
                    base.Header = null;
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFile" /> class.
        /// </summary>
        public BinaryFile()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFile" /> class.
        /// </summary>
        /// 
        /// <param name="name">
        ///     The complete path to the binary file.
        /// </param>
        public BinaryFile(String name) : base(name)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFile" /> class.
        /// </summary>
        /// 
        /// <param name="name">
        ///     The complete path to the binary file.
        /// </param>
        /// 
        /// <param name="isCompressed">
        ///     Optional. <see langword="true" /> if data in the binary file is compressed; otherwise <see langword="false" />.
        /// </param>
        public BinaryFile(String name, Boolean isCompressed) : base(name, isCompressed)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFile" /> class.
        /// </summary>
        /// 
        /// <param name="name">
        ///     The complete path to the binary file.
        /// </param>
        /// 
        /// <param name="isCompressed">
        ///     Optional. <see langword="true" /> if data in the binary file is compressed; otherwise <see langword="false" />.
        /// </param>
        /// 
        /// <param name="data">
        ///     Binary file data object.
        /// </param>
        public BinaryFile(String name, Boolean isCompressed, TData data) : base(name, isCompressed, data, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BinaryFile" /> class.
        /// </summary>
        /// 
        /// <param name="name">
        ///     The complete path to the binary file.
        /// </param>
        /// 
        /// <param name="isCompressed">
        ///     Optional. <see langword="true" /> if data in the binary file is compressed; otherwise <see langword="false" />.
        /// </param>
        /// 
        /// <param name="data">
        ///     Binary file data object.
        /// </param>
        /// 
        /// <param name="header">
        ///     Binary file header object.
        /// </param>
        public BinaryFile(String name, Boolean isCompressed, TData data, THeader header) : 
            base(name, isCompressed, data, header)
        {
        }
        #endregion
        
        #region Methods

        /// <summary>
        ///     Reads data from the <see cref="BinaryFile" /> object.
        /// </summary>
        /// 
        /// <param name="data">
        ///     Binary reader object containing the data.
        /// </param>
        /// 
        /// <returns>
        ///     <see langword="true" /> if the data was successfully read; otherwise <see langword="false" />.
        /// </returns>
        /// 
        /// <exception cref="BinaryFileException">
        ///     The <paramref name="data" /> parameter object is not a <typeparamref name="TData" /> object.
        /// </exception>
        public override Boolean ReadData(IBinaryReader data)
        {
            // The parameter is typed as IBinaryReader, so any reader can arrive here. Only a TData
            // is forwarded. The is test is false for null, so a null reader raises a
            // BinaryFileException and never reaches the base class.
            if (data is TData)
            {
                return base.ReadData(data);
            }
            // Both type names are passed because the message names the full generic type
            // BinaryFile<THeader,TData>. Only the {1} slot names the expected type.
            throw new BinaryFileException(String.Format(CultureInfo.InvariantCulture, 
                "The 'BinaryFile<{0},{1}>.ReadData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name,
                typeof(TData).Name));
        }

        /// <summary>
        ///     Reads data from the <see cref="BinaryFile" /> object.
        /// </summary>
        /// 
        /// <param name="data">
        ///     Binary reader object containing the data.
        /// </param>
        /// 
        /// <returns>
        ///     <see langword="true" /> if the data was successfully read; otherwise <see langword="false" />.
        /// </returns>
        public virtual Boolean ReadData(TData data)
        {
            // Calling base directly skips the type test in the IBinaryReader override, since the
            // argument is already a TData. Unlike that override, a null argument is passed on to
            // the base class unchecked.
            return base.ReadData(data);
        }

        /// <summary>
        ///     Writes data to the <see cref="BinaryFile" /> object.
        /// </summary>
        /// 
        /// <param name="data">
        ///     Binary writer object to write the data.
        /// </param>
        /// 
        /// <exception cref="BinaryFileException">
        ///     The <paramref name="data" /> parameter object is not a <typeparamref name="TData" /> object.
        /// </exception>
        public override void WriteData(IBinaryWriter data)
        {
            // This has the same rule as ReadData: null or any writer that is not a TData throws,
            // so the base class only ever receives a TData through this override.
            if (data is TData)
            {
                base.WriteData(data);
            }
            else
            {
                // Exception
                throw new BinaryFileException(String.Format(CultureInfo.InvariantCulture, 
                    "The 'BinaryFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name,
                    typeof(TData).Name));
            }
        }

        /// <summary>
        ///     Writes data to the <see cref="BinaryFile" /> object.
        /// </summary>
        /// 
        /// <param name="data">
        ///     Binary writer object to write the data.
        /// </param>
        public virtual void WriteData(TData data)
        {
            // A TData argument binds to this overload at compile time, so no runtime check is
            // needed. A null still goes through to the base class, where the override would have
            // rejected it.
            base.WriteData(data);
        }        
        #endregion
    }
}
