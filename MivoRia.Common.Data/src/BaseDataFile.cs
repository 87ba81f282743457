/*
 * Abstract record file that wraps a BaseFile and forwards most of its properties and its open and
 * close calls to that object. It also holds the formatter parameters and property-selection
 * settings that subclasses read when they turn records into output. Subclasses must assign
 * FileObject and implement record reading, writing and cloning. Disposal follows the standard
 * pattern: an explicit Dispose releases the wrapped file once, while the finalizer only marks the
 * object as disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    abstract public class BaseDataFile : IDisposable
    {
        /// <summary>
        /// Stays at its default until a subclass assigns FileObject. Every forwarding member reads
        /// through it, so it must be set before any of them is used.
        /// </summary>
        private BaseFile _baseFile = default(BaseFile);
        private BaseDataFormatterParameters _dataFormatterParameters = null;
        private BaseDataFormatterParameters _headerFormatterParameters = null;
        private bool _isDisposed = false;
        private bool _includeSelectedProperties = true;
        /// <summary>
        /// Starts as an empty dictionary, but the SelectedProperties setter can replace it with any
        /// instance, including null.
        /// </summary>
        private Dictionary<string, bool> _hashSelectedProperties = new Dictionary<string, bool>();
        private bool _sortProperties = false;

        #region Properties
        public long CountRecords { get { return _baseFile.CountRecords; } }

        public Object Data { get { return _baseFile.Data; } set { _baseFile.Data = value; } }

        public BaseFile FileObject { get { return _baseFile; } protected set { _baseFile = value; } }

        public Object Header { get { return _baseFile.Header; } set { _baseFile.Header = value; } }

        public bool IncludeSelectedProperties { get { return _includeSelectedProperties; } set { _includeSelectedProperties = value; } }

        public bool IsCompressed { get { return _baseFile.IsCompressed; } set { _baseFile.IsCompressed = value; } }

        public ILogger Log { get { return _baseFile.Log; } set { _baseFile.Log = value; } }

        public int MemoryStreamInitialCapacity { get { return _baseFile.MemoryStreamInitialCapacity; } set { _baseFile.MemoryStreamInitialCapacity = value; } }

        public MemoryStream MemoryStreamObject { get { return _baseFile.MemoryStreamObject; } set { _baseFile.MemoryStreamObject = value; } }

        public string Name { get { return _baseFile.Name; } set { _baseFile.Name = value; } }

        public Dictionary<string, bool> SelectedProperties { get { return _hashSelectedProperties; } set { _hashSelectedProperties = value; } }

        public bool SortProperties { get { return _sortProperties; } set { _sortProperties = value; } }

        public BaseDataFormatterParameters DataFormatterParameters { get { return _dataFormatterParameters; } set { _dataFormatterParameters = value; } }

        public BaseDataFormatterParameters HeaderFormatterParameters { get { return _headerFormatterParameters; } set { _headerFormatterParameters = value; } }

        public bool UseMemoryStream { get { return _baseFile.UseMemoryStream; } set { _baseFile.UseMemoryStream = value; } }
        #endregion

        #region Public and Protected Methods

        /// <summary>
        /// Passes false, so finalization never touches _baseFile and only records that the object
        /// is disposed.
        /// </summary>
        ~BaseDataFile()
        {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual so subclasses can add their own setup around the wrapped file's open. The base
        /// keeps no open or closed state of its own.
        /// </summary>
        virtual public void OpenRead()
        {
            _baseFile.OpenRead();
        }

        virtual public void OpenWrite()
        {
            _baseFile.OpenWrite();
        }

        public void Close()
        {
            _baseFile.Close();
        }

        abstract public object CloneRecord();

        protected BaseDataFile() 
        {
            // Do nothing.
        }

        /// <summary>
        /// The flag makes repeated calls harmless, so _baseFile.Dispose runs at most once, and only
        /// when disposing is true, which happens only through the public Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (false == _isDisposed)
            {
                if (disposing)
                {
                    _baseFile.Dispose();
                }

                _isDisposed = true;
            }
        }

        abstract public bool ReadRecord();

        abstract public void WriteRecord(Object record);
        #endregion
    }
}
