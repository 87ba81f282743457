using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    public class DictionaryJob<TKey, TValue> : Job where TValue : class, IKey, IBinaryReaderWriter, new()
    {
        protected object _lockDictionary = new object();
        public virtual bool HoldLockWhileWriting { get; private set; } = true;

        public bool ReadFromBackupOnCorruption { get; set; } = true;

        protected IDictionary<TKey, TValue> _dictionaryData = null;
        private bool _isFirstIteration = true;
        private bool _isCompressed = true;
        private byte _currentVersion = 1;

        private int _capacity = CapacityLimits.DefaultInt;
        private bool _isSorted = false;

        private string _dirName = null;
        private string _fileName = null;

        public int Count
        {
            get
            {
                lock (_lockDictionary)
                    return _dictionaryData?.Count ?? 0;
            }
        }

        public int Capacity
        {
            get
            {
                return _capacity;
            }
            set
            {
                _capacity = CapacityLimits.Validate(value);
            }
        }

        public byte CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            protected set
            {
                _currentVersion = BaseVersionedData.VersionLimits.Validate(value);
            }
        }

        public string DirectoryName
        {
            get
            {
                return _dirName ?? FileUtility.DirectoryCache;
            }
            protected set
            {
                ConfigParameter.SetMember(ref _dirName, value, 255, nameof(DictionaryJob<TKey, TValue>) + "." + nameof(DirectoryName), ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            protected set
            {
                ConfigParameter.SetMember(ref _fileName, value, 255, nameof(DictionaryJob<TKey, TValue>) + "." + nameof(FileName), ConfigParameter.SetMemberOptions.ThrowException | ConfigParameter.SetMemberOptions.PreventNullOrEmptyString);
            }
        }

        public string FilePathName
        {
            get
            {
                return (_dirName != null && _fileName != null) ? FileUtility.ConcatenateDirectoryAndFile(_dirName, _fileName) : null;
            }
        }

        public string FilePathNameBak
        {
            get
            {
                var fpn = FilePathName; return fpn != null ? fpn + ".bak" : null;
            }
        }

        public bool IsCompressed
        {
            get
            {
                return _isCompressed;
            }
            protected set
            {
                _isCompressed = value;
            }
        }

        public bool IsFirstIteration
        {
            get
            {
                return _isFirstIteration;
            }
            protected set
            {
                _isFirstIteration = value;
            }
        }

        public bool IsSorted
        {
            get
            {
                return _isSorted;
            }
            set
            {
                _isSorted = value;
            }
        }


        public TValue this[TKey key]
        {
            get
            {
                var ret = default(TValue);

                lock (_lockDictionary)
                {
                    _dictionaryData?.TryGetValue(key, out ret);
                }

                return ret;
            }
        }

        public DictionaryJob()
        {
        }

        public DictionaryJob(string fileName) : this(1, fileName, FileUtility.DirectoryCache, true)
        {
        }

        public DictionaryJob(string fileName, string dirName) : this(1, fileName, dirName, true)
        {
        }

        public DictionaryJob(byte currentVersion, string fileName, string dirName, bool holdLockWhileWriting = true)
        {
            CurrentVersion = currentVersion;
            FileName = fileName;
            DirectoryName = dirName;
            HoldLockWhileWriting = holdLockWhileWriting;
        }

        public override bool DoWork()
        {
            if (!_isFirstIteration)
            {
                ReadWrite(false);
            }
            else
            {
                _isFirstIteration = false;

                lock (_lockDictionary)
                {
                    // Just in case somebody added objects before we loaded from file.
                    if (_dictionaryData == null)
                        CreateDictionary();
                }
            }

            return true;
        }

        public virtual void ReadWrite(bool read)
        {
            var fpn = FilePathName; if (fpn != null) BinaryFile.ReadWrite(read, CurrentVersion, fpn, _dictionaryData, _isCompressed, true, Log, _lockDictionary, ReadFromBackupOnCorruption, HoldLockWhileWriting);
        }

        protected override void Initialize()
        {
            CreateDictionary();

            try
            {
                ReadWrite(true);
            }
            catch (Exception ex)
            {
                var logger = Log;

#if !UNSAFE_LOG_SUPPRESSION
                if (AutoInstall.AppType == AutoInstall.ApplicationType.Client)
                {
                    if (logger != null)
                        logger.Error(MivoRia.Common.Core.Log.Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this, true, true));
                }
                else
#endif
#if !UNSAFE_LOG_SUPPRESSION
                {
                    if (logger != null)
                        logger.Warn(MivoRia.Common.Core.Log.Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this, true, true));
                }
#endif

            }

            base.Initialize();
        }

        protected override void Terminate()
        {
            try
            {
                ReadWrite(false);
            }
            catch (Exception ex)
            {
                var logger = Log;
                if (logger != null)
                    logger.Warn(MivoRia.Common.Core.Log.Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this, true, true));
            }

            base.Terminate();
        }

        public virtual void Clear()
        {
            lock (_lockDictionary)
            {
                if (Count > 0)
                    _dictionaryData.Clear();
            }
        }

        public virtual void Add(TValue item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            lock (_lockDictionary)
            {
                if (_dictionaryData == null)
                    CreateDictionary();

                _dictionaryData[(TKey) item.Key] = item;
            }
        }

        public virtual bool Remove(TKey key)
        {
            var ret = false;

            lock (_lockDictionary)
            {
                ret = _dictionaryData?.Remove(key) ?? false;
            }

            return ret;
        }

        public IDictionary<TKey, TValue> GetDictionaryForUnitTest()
        {
            return _dictionaryData;
        }

        protected void CreateDictionary()
        {
            lock (_lockDictionary)
            {
                if (!_isSorted)
                    _dictionaryData = new Dictionary<TKey, TValue>(_capacity);
                else
                    _dictionaryData = new SortedDictionary<TKey, TValue>();
            }
        }

        private static readonly ConfigParameterIntegerLimits CapacityLimits = new ConfigParameterIntegerLimits(10000, 1000, 10000000);
    }
}
