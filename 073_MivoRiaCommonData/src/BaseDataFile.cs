/*
 * Wraps a BaseFile from the core IO library and forwards most of its public surface to that
 * object: record count, data, header, compression, log, memory-stream settings and name. It also
 * keeps its own property-selection and formatter settings. A subclass must assign FileObject
 * before any forwarding member, OpenRead, OpenWrite, Close or Dispose is used, because each of
 * them dereferences the wrapped file. Record reading, writing and cloning are left to subclasses,
 * and disposing this object disposes the wrapped file once.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// Base class for file objects containing data records with read and write methods.
    /// </summary>
    public abstract class BaseDataFile : IDisposable
    {
        /// <summary>
        /// This field stays null until a subclass assigns it through the FileObject setter.
        /// </summary>
        private MivoRia.Common.Core.IO.BaseFile _baseFile;
        private bool _includeSelectedProperties = true;
        private bool _isDisposed;
        /// <summary>
        /// Starts as an empty dictionary rather than null. The SelectedProperties setter can
        /// replace it with any dictionary, including null.
        /// </summary>
        private Dictionary<string, bool> _hashSelectedProperties = new();
        private BaseDataFormatterParameters _dataFormatterParameters;
        private BaseDataFormatterParameters _headerFormatterParameters;
        private bool _sortProperties;

        /// <summary>
        /// The count comes from the wrapped file and is not tracked here.
        /// </summary>
        public long CountRecords
        {
            get
            {
                return _baseFile.CountRecords;
            }
        }

        public object Data
        {
            get { return _baseFile.Data; }
            set { _baseFile.Data = value; }
        }

        /// <summary>
        /// The setter is protected, so only a subclass can choose which BaseFile is wrapped.
        /// </summary>
        public BaseFile FileObject
        {
            get { return _baseFile; }
            protected set { _baseFile = value; }
        }

        public object Header
        {
            get { return _baseFile.Header; }
            set { _baseFile.Header = value; }
        }

        public bool IncludeSelectedProperties
        {
            get { return _includeSelectedProperties; }
            set { _includeSelectedProperties = value; }
        }

        public bool IsCompressed
        {
            get { return _baseFile.IsCompressed; }
            set { _baseFile.IsCompressed = value; }
        }

        public ILogger Log
        {
            get { return _baseFile.Log; }
            set { _baseFile.Log = value; }
        }

        public int MemoryStreamInitialCapacity
        {
            get { return _baseFile.MemoryStreamInitialCapacity; }
            set { _baseFile.MemoryStreamInitialCapacity = value; }
        }

        public MemoryStream MemoryStreamObject
        {
            get { return _baseFile.MemoryStreamObject; }
            set { _baseFile.MemoryStreamObject = value; }
        }

        public string Name
        {
            get { return _baseFile.Name; }
            set { _baseFile.Name = value; }
        }

        public Dictionary<string, bool> SelectedProperties
        {
            get { return _hashSelectedProperties; }
            set { _hashSelectedProperties = value; }
        }

        public bool SortProperties
        {
            get { return _sortProperties; }
            set { _sortProperties = value; }
        }

        public BaseDataFormatterParameters DataFormatterParameters
        {
            get { return _dataFormatterParameters; }
            set { _dataFormatterParameters = value; }
        }

        /// <summary>
        /// a pointer to a BaseDataFormatterParameters instance to gateway a list of properties used to serialized the Header object to string format
        /// </summary>
        public BaseDataFormatterParameters HeaderFormatterParameters
        {
            get { return _headerFormatterParameters; }
            set { _headerFormatterParameters = value; }
        }

        public bool UseMemoryStream
        {
            get { return _baseFile.UseMemoryStream; }
            set { _baseFile.UseMemoryStream = value; }
        }

        #region Constructors/Destructors

        protected BaseDataFile()
        {
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which does not touch the wrapped file. It only marks
        /// this object as disposed.
        /// </summary>
        ~BaseDataFile()
        {
            // Do not change this. Change the Dispose(boolean) method instead
            Dispose(false);
        }

        #endregion Constructors/Destructors

        #region Public Methods

        public void Dispose()
        {
            // Do not change this. Change the Dispose(boolean) method instead
            Dispose(true);
            // Suppressing finalization after an explicit Dispose keeps the finalizer from running
            // Dispose(false) again later.
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Public Abstract Methods

        public abstract object CloneRecord();

        /// <summary>
        /// The base version only forwards to the wrapped file. It is virtual so a subclass can add
        /// steps around the open.
        /// </summary>
        public virtual void OpenRead()
        {
            _baseFile.OpenRead();
        }

        public virtual void OpenWrite()
        {
            _baseFile.OpenWrite();
        }

        public abstract bool ReadRecord();

        /// <summary>
        /// Close only forwards to the wrapped file. It does not set _isDisposed, so Dispose still
        /// has to be called to release the wrapped file.
        /// </summary>
        public void Close()
        {
            _baseFile.Close();
        }

        public abstract void WriteRecord(object record);

        #endregion Public Abstract Methods

        #region Private Methods

        /// <summary>
        /// The _isDisposed flag turns any repeated call into a no-op. The wrapped file is disposed
        /// only on the explicit Dispose() path.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _baseFile.Dispose();
                }
                _isDisposed = true;
            }
        }

        #endregion Private Methods
    }

    #region BaseDataFileException class

    [Serializable()]
    public class BaseDataFileException : Exception
    {
        public BaseDataFileException()
        {
        }

        public BaseDataFileException(string msg) : base(msg)
        {
        }

        public BaseDataFileException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }
    }

    #endregion BaseDataFileException class
}
