/*
 * Manages one file-backed cache entry, created either new from a name prefix or reopened from an
 * identifier byte sequence that points at an existing file. The constructor requires exactly one
 * of the two. A prefix produces a fresh path from the prefix, a UTC timestamp and a random number.
 * An identifier is checked for signature framing, length and name format, then mapped back to a
 * file that must already exist. A CachingMemoryStream is then opened, and its CacheStatus decides
 * when Buffer (Active) and Filename and IdBytes (Committed) can be read.
 */
using MivoRia.Agent.Foundation.IO;
using MivoRia.Agent.Foundation.IO.Enums;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    /// <summary>
    /// This class is not thread-safe and should not be used by multiple concurrent threads.
    /// </summary>
    public class DataFileCacheEntry : IDataCacheEntry
    {
        #region Protected Constants
        
        protected const int ArrayStartIndex = 0;
        /// <summary>
        /// Always 18 characters (8 date digits, a dash, 9 time digits), so a new base name is the
        /// prefix length plus 26; prefix "log" gives 29.
        /// </summary>
        protected const string DateTimeFormat = "yyyyMMdd-HHmmssfff";
        protected const string FieldDelimiter = "-";
        /// <summary>
        /// Random.Next treats this bound as exclusive, so the random field ranges from 0 to 999999
        /// and fits the six zero-padded digits.
        /// </summary>
        protected const int MaxRandom = 1000000;
        protected const int MinRandom = 0;
        protected const int MinPrefixLengthAllowed = 1;
        protected const int RandomDigitsLength = 6;
        protected const string RandomNumberFormatSpecifier = "D";

        #endregion

        #region Protected Fields

        /// <summary>
        /// Backs Stream, Status and Buffer; set to null on disposal, which makes Status report
        /// Indeterminate.
        /// </summary>
        protected CachingMemoryStream _cachingMemoryStream;
        protected bool _disposedValue;
        /// <summary>
        /// Switched to Existing only when the entry is built from idBytes; CreateStream reads it to
        /// choose which stream constructor to call.
        /// </summary>
        protected CacheEntryAccessMode _cacheEntryAccessMode = CacheEntryAccessMode.New;
        protected string _fileName;
        /// <summary>
        /// Caches the identifier: the caller's bytes for a reopened entry, or the bytes rebuilt on
        /// the first IdBytes read for a new one.
        /// </summary>
        protected IReadOnlyList<byte> _validIdBytes;

        #endregion

        #region Protected Properties

        protected IDataFileCacheEntryPolicy Policy { get; set; }
        protected IFileSystem FileSystem { get; set; }

        #endregion

        #region Protected Fields

        /// <summary>
        /// Padding uses a character that is invalid in file names, and prefixes containing such
        /// characters are rejected. TrimStart in ValidateIdBytesAndExtractBaseCacheFilename can
        /// therefore remove padding without eating any real name characters.
        /// </summary>
        protected readonly char BaseFilePaddingChar = Path.GetInvalidFileNameChars().First();
        /// <summary>
        /// Combines to "D6", which zero-pads the random number to six digits, so 42 becomes
        /// "000042".
        /// </summary>
        protected readonly string RandomFormat = RandomNumberFormatSpecifier + RandomDigitsLength.ToString();

        #endregion

        #region Constructors

        /// <summary>
        /// Validation must come first because it sets _fileName and _cacheEntryAccessMode, which
        /// CreateStream reads.
        /// </summary>
        public DataFileCacheEntry(
            IFileSystem fileSystem, IDataFileCacheEntryPolicy dataFileCacheEntryPolicy, string prefix, IReadOnlyList<byte> idBytes)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Policy = dataFileCacheEntryPolicy ?? throw new ArgumentNullException(nameof(dataFileCacheEntryPolicy));
            ValidateInputsAndInitializeFilename(prefix, idBytes);
            CreateStream();
        }

        #endregion

        #region Public Methods

        public virtual IReadOnlyList<byte> Buffer
        {
            get
            {
                // The contents can only be read while the stream is Active; once committed, the
                // data is read through the file name instead.
                if(Status != CacheStatus.Active)
                {
                    throw new InvalidOperationException(string.Format(
                        "Cannot read {0} when cache entry is not {1}.", nameof(Buffer), CacheStatus.Active));
                }

                return _cachingMemoryStream.ToArray();
            }
        }

        public virtual void Delete()
        {
            // The file is deleted before Dispose clears _fileName, so the path is still set when
            // the delete call reads it.
            FileSystem.File.Delete(_fileName);
            Dispose(true);
        }

        public virtual string Filename
        {
            get
            {
                if(Status != CacheStatus.Committed)
                {
                    throw new InvalidOperationException(string.Format(
                        "Cache entry should be {0} to get the {1}.", CacheStatus.Committed, nameof(Filename)));
                }

                return _fileName;
            }
            protected set
            {
                _fileName = value;
            }
        }

        public virtual IReadOnlyList<byte> IdBytes
        {
            get
            {
                if(Status != CacheStatus.Committed)
                {
                    throw new InvalidOperationException(string.Format(
                        "Cannot read {0} when cache entry is not {1}.", nameof(IdBytes), CacheStatus.Committed));
                }

                // A reopened entry returns the identifier it was built from, without touching the
                // file system.
                if(_validIdBytes != null)
                {
                    return _validIdBytes;
                }

                // The file name without its extension is left-padded to the fixed base-name width,
                // so the padding goes in front of the name; the frame reads signature, padded
                // name, signature.
                string baseCacheFileName = FileSystem.FileInfo.FromFileName(Filename).Name.TrimEnd(Policy.CacheFileExtension).PadLeft(
                    Policy.MaximumBaseFileNameLength, BaseFilePaddingChar);
                // Capacity is preset to the expected total; this equals the final size when each
                // name character encodes to a single UTF-8 byte.
                List<byte> idBytes = new List<byte>(IdBytesLength);
                idBytes.AddRange(Policy.IdBytesSignature);
                idBytes.AddRange(GetUtf8EncodedBytes(baseCacheFileName));
                idBytes.AddRange(Policy.IdBytesSignature);
                _validIdBytes = idBytes;
                return _validIdBytes;
            }
        }

        /// <summary>
        /// Indeterminate covers both a disposed entry and one whose stream was never created.
        /// </summary>
        public virtual CacheStatus Status => _cachingMemoryStream?.CacheStatus ?? CacheStatus.Indeterminate;

        public virtual IStream Stream { get; protected set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The _disposedValue flag makes repeat calls (for example Delete followed by Dispose) do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!_disposedValue)
            {
                if(disposing)
                {
                    Stream?.Dispose();
                    Stream = null;

                    _cachingMemoryStream?.Dispose();
                    _cachingMemoryStream = null;

                    _fileName = null;
                    _validIdBytes = null;
                }

                _disposedValue = true;
            }
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Methods

        protected virtual void AssignFilename(string baseFileName)
        {
            // Rebuilds the path exactly as InitializeFilename does, so a name extracted from an
            // identifier resolves to the same file that produced it.
            _fileName = $@"{Path.Combine(Policy.CacheFileDirectory, baseFileName)}{Policy.CacheFileExtension}";
            if(!FileSystem.File.Exists(_fileName))
            {
                throw new FileNotFoundException("File does not exist.", _fileName);
            }
        }

        protected virtual bool ContainsInvalidFileNameChars(string value)
        {
            return Path.GetInvalidFileNameChars().Intersect(value).Any();
        }

        protected virtual void CreateStream()
        {
            if(_cachingMemoryStream != null)
            {
                throw new InvalidOperationException("Stream already exists. Creating multiple streams is not allowed.");
            }

            // Existing entries open the file by path. New entries also pass the policy's in-memory
            // threshold size.
            if(_cacheEntryAccessMode == CacheEntryAccessMode.Existing)
            {
                _cachingMemoryStream = new CachingMemoryStream(FileSystem, _fileName);
            }
            else
            {
                _cachingMemoryStream = new CachingMemoryStream(FileSystem, _fileName, Policy.InMemoryThresholdSize);
            }

            Stream = new FxStreamWrapper(_cachingMemoryStream);
        }

        protected virtual byte[] GetUtf8EncodedBytes(string value)
        {
            byte[] bytes = null;
            try
            {
                bytes = Encoding.UTF8.GetBytes(value);
            }
            catch(ArgumentNullException ex)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(ex);
            }
            catch(EncoderFallbackException ex)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(ex);
            }

            return bytes;
        }

        protected virtual void InitializeFilename(string prefix)
        {
            string random = new Random().Next(MinRandom, MaxRandom).ToString(RandomFormat);
            string dateTime = DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            // Yields prefix-yyyyMMdd-HHmmssfff-NNNNNN, the dash-separated shape that
            // VerifyBaseFileNameFormat later requires.
            string baseCacheFileName = prefix + FieldDelimiter + dateTime + FieldDelimiter + random;
            // Enforced because IdBytes pads the name into a fixed slot of
            // MaximumBaseFileNameLength characters, and a longer name would not fit.
            if(baseCacheFileName.Length > Policy.MaximumBaseFileNameLength)
            {
                throw new InvalidDataException(string.Format(
                    "BaseCacheFileName ({0}) length ({1}) exceeded system limit of {2}.",
                    baseCacheFileName, baseCacheFileName.Length, Policy.MaximumBaseFileNameLength));
            }

            _fileName = $@"{Path.Combine(Policy.CacheFileDirectory, baseCacheFileName)}{Policy.CacheFileExtension}";
            if(_fileName.Length > Policy.MaximumFilePathLength)
            {
                throw new InvalidDataException(string.Format(
                    "Filename ({0}) length ({1}) exceeded system limit of {2}.",
                    _fileName, _fileName.Length, Policy.MaximumFilePathLength));
            }
        }

        protected virtual void ThrowInvalidDataException(Exception innerEx)
        {
            throw new InvalidDataException("An error occurred during validating the IdBytes which determined to be invalid and, therefore, there is no external cache entry and this is okay. This error can be safely ignored, see inner exception for more details.", innerEx);
        }

        protected virtual void ThrowInvalidDataExceptionForUtf8Conversion(Exception innerEx)
        {
            throw new InvalidDataException("An error was encountered while encoding or decoding UTF8 data since IdBytes provided here may not be a real IdBytes identifier to an external cache file and this error can be safely ignored, see inner exception for more details.", innerEx);
        }

        protected virtual string ValidateIdBytesAndExtractBaseCacheFilename(IReadOnlyList<byte> idBytes)
        {
            // A span over a copied array lets the signature and name regions be sliced without
            // further copies.
            ReadOnlySpan<byte> idBytesSpan = idBytes.ToArray();
            int signatureCount = Policy.IdBytesSignature.Count;
            string baseCacheFilename = null;
            try
            {
                // The length check runs first, so the slices below stay in range. Example: a
                // 2-byte signature and a 32-byte name slot require 36 bytes, with the name at
                // offsets 2 to 33 and the closing signature at 34 to 35.
                VerifyIdBytesLengthExpected(idBytes.Count);

                VerifyIdBytesStartWithSignature(idBytesSpan.Slice(ArrayStartIndex, signatureCount));

                // Slicing from signature count plus name width takes everything after the name
                // slot, which after the length check is exactly one signature's worth.
                VerifyIdBytesEndsWithSignature(
                    idBytesSpan.Slice(signatureCount + Policy.MaximumBaseFileNameLength));

                ReadOnlySpan<byte> filenameSpan =
                    idBytesSpan.Slice(signatureCount, Policy.MaximumBaseFileNameLength);
                // Padding characters are removed before the format check, so a padded slot decodes
                // to the bare base file name.
                baseCacheFilename = GetUtf8EncodedString(filenameSpan).TrimStart(BaseFilePaddingChar);
                VerifyBaseFileNameFormat(baseCacheFilename);
            }
            catch(InvalidDataException ex)
            {
                // Validation failures of either type come out as a single InvalidDataException
                // that wraps the original.
                ThrowInvalidDataException(ex);
            }
            catch(ArgumentOutOfRangeException ex)
            {
                ThrowInvalidDataException(ex);
            }
            return baseCacheFilename;
        }

        protected virtual void ValidateInputsAndInitializeFilename(string prefix, IReadOnlyList<byte> idBytes)
        {
            // Exactly one of prefix and idBytes must be non-null: null prefix means reopen,
            // non-null prefix means create.
            if(prefix == null && idBytes == null)
            {
                throw new ArgumentNullException("Both prefix and idBytes cannot be null.");
            }

            // Runs before the branch, so an empty or whitespace prefix is rejected even when
            // idBytes is also supplied.
            if(!(prefix is null) && prefix.IsEmptyOrWhiteSpace())
            {
                throw new ArgumentOutOfRangeException(nameof(prefix), "cannot be an empty or all-whitespace string.");
            }

            if(prefix == null)
            {
                if(idBytes.Count == 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(idBytes), "cannot be empty.");
                }

                string baseCacheFilename = ValidateIdBytesAndExtractBaseCacheFilename(idBytes);
                // Stored before AssignFilename checks that the file exists; if that check throws,
                // construction fails and the entry is never returned.
                _validIdBytes = idBytes;
                AssignFilename(baseCacheFilename);
                _cacheEntryAccessMode = CacheEntryAccessMode.Existing;
                return;
            }
            
            if(idBytes != null)
            {
                throw new ArgumentException(nameof(idBytes), "is expected to be null when valid prefix is supplied.");
            }

            // Checked before InitializeFilename, which applies the stricter total base-name and
            // full-path limits.
            if(prefix.Length > Policy.MaximumPrefixLength)
            {
                throw new ArgumentOutOfRangeException(nameof(prefix),
                    string.Format("length ({0}) cannot exceed policy limit of {1}.",
                    prefix.Length, Policy.MaximumPrefixLength));
            }

            if(ContainsInvalidFileNameChars(prefix))
            {
                throw new ArgumentException(nameof(prefix), "contains invalid file name characters.");
            }
            
            InitializeFilename(prefix);
        }

        protected virtual void VerifyBaseFileNameFormat(string baseFileName)
        {
            // Tokens are read from the end because a prefix may itself contain dashes;
            // "my-log-20240101-..." still has the date, time and random number as its last three
            // tokens.
            string[] tokens = baseFileName.Split(FieldDelimiter[0]);
            if(tokens == null || tokens.Length < 4 || ContainsInvalidFileNameChars(baseFileName))
            {
                throw new InvalidDataException("Base file name not in proper format.");
            }

            if(!int.TryParse(tokens[tokens.Length - 1], out int randomNumber))
            {
                throw new InvalidDataException("Base file name does not contain valid random number.");
            }

            // The time token holds nine digits (HHmmssfff), which is at most 235959999 and fits in
            // an int.
            if(!int.TryParse(tokens[tokens.Length - 2], out int timestamp))
            {
                throw new InvalidDataException("Base file name does not contain valid time format.");
            }

            if(!int.TryParse(tokens[tokens.Length - 3], out int dateStamp))
            {
                throw new InvalidDataException("Base file name does not contain valid date format.");
            }
        }

        protected virtual void VerifyIdBytesLengthExpected(int idBytesCount)
        {
            if(IdBytesLength != idBytesCount)
            {
                throw new InvalidDataException(string.Format(
                    "Actual IdBytes length ({0}) is " +
                    "not equal to the expected length ({1}).",
                    idBytesCount, IdBytesLength));
            }
        }

        protected string GetUtf8EncodedString(ReadOnlySpan<byte> bytes)
        {
            string value = null;
            try
            {
                value = Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch(ArgumentNullException ex)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(ex);
            }
            catch(DecoderFallbackException ex)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(ex);
            }
            catch(ArgumentException ex)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(ex);
            }
            return value;
        }

        protected void VerifyIdBytesEndsWithSignature(ReadOnlySpan<byte> signature)
        {
            if(!signature.SequenceEqual(Policy.IdBytesSignature.ToArray()))
            {
                throw new InvalidDataException("IdBytes does not end with valid signature.");
            }
        }

        protected void VerifyIdBytesStartWithSignature(ReadOnlySpan<byte> signature)
        {
            if(!signature.SequenceEqual(Policy.IdBytesSignature.ToArray()))
            {
                throw new InvalidDataException("IdBytes does not start with valid signature.");
            }
        }

        #endregion

        #region Protected Properties

        protected virtual int IdBytesLength
        {
            get
            {
                // The frame holds two copies of the signature plus the fixed name slot; a 4-byte
                // signature with a 40-character slot gives 48.
                return Policy.IdBytesSignature.Count * 2 + Policy.MaximumBaseFileNameLength;
            }
        }
        
        #endregion
    }
}
