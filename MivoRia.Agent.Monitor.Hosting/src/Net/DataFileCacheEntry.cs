/*
 * Represents one cached data entry tied to a cache file path, created in one of two ways. A name
 * prefix yields a new unique file name and an internal-mode stream; identifier bytes are decoded
 * back to an existing file and give an external-mode stream. The constructor validates input and
 * fixes _fileName and _cacheEntryAccessMode before CreateStream reads them. Status comes from the
 * caching stream and gates Buffer (Created) and Filename and IdBytes (Saved). The IdBytes getter
 * and ValidateIdBytesAndExtractBaseCacheFilename share one layout: signature, base file name
 * left-padded to the policy maximum, signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using MivoRia.Agent.Foundation.IO;
using MivoRia.Agent.Foundation.IO.Enums;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    public class DataFileCacheEntry : IDataCacheEntry
    {
        protected const int ArrayStartIndex = 0;
        /// <summary>
        /// Eighteen characters that contain the field delimiter, so the timestamp adds two
        /// dash-separated segments (date and time) that VerifyBaseFileNameFormat later parses as
        /// integers.
        /// </summary>
        protected const string DateTimeFormat = "yyyyMMdd-HHmmssfff";
        protected const string FieldDelimiter = "-";
        /// <summary>
        /// Random.Next excludes the upper bound, so values run from 0 to 999999 and always fit the
        /// six digits of RandomFormat.
        /// </summary>
        protected const int MaxRandom = 1000000;
        protected const int MinRandom = 0;
        protected const int MinPrefixLengthAllowed = 1;
        protected const int RandomDigitsLength = 6;
        protected const string RandomNumberFormatSpecifier = "D";
        /// <summary>
        /// Set by the first Dispose(bool) call so later calls do nothing.
        /// </summary>
        protected bool _disposedValue = false;

        protected CacheEntryAccessMode _cacheEntryAccessMode = CacheEntryAccessMode.Internal;
        protected CachingMemoryStream _cachingMemoryStream = null;
        protected string _fileName = null;
        /// <summary>
        /// Caches the identifier. It is stored as given when the entry is opened from id bytes, and
        /// built lazily by the IdBytes getter otherwise.
        /// </summary>
        protected IReadOnlyList<byte> _validIdBytes = null;

        /// <summary>
        /// Padding is drawn from the invalid file name characters, so it cannot occur in an
        /// accepted base name. TrimStart on decode therefore strips only padding.
        /// </summary>
        protected readonly char BaseFilePaddingChar = Path.GetInvalidFileNameChars().First();
        /// <summary>
        /// Evaluates to "D6", which zero-pads the random number: 42 becomes "000042".
        /// </summary>
        protected readonly string RandomFormat = $"{RandomNumberFormatSpecifier}{RandomDigitsLength}";

        protected IDataFileCacheEntryPolicy Policy { get; set; }
        protected IFileSystem FileSystem { get; set; }

        public DataFileCacheEntry(
            IFileSystem fileSystem,
            IDataFileCacheEntryPolicy dataFileCacheEntryPolicy,
            string prefix,
            IReadOnlyList<byte> idBytes)
        {
            FileSystem =
                fileSystem ??
                throw new ArgumentNullException($"{nameof(fileSystem)}");

            Policy =
                dataFileCacheEntryPolicy ??
                throw new ArgumentNullException($"{nameof(dataFileCacheEntryPolicy)}");

            // Must run before CreateStream, which reads _fileName and _cacheEntryAccessMode set
            // here. The prefix path keeps the Internal default.
            ValidateInputsAndInitializeFilename(prefix, idBytes);
            CreateStream();
        }

        #region IDataCacheEntry implementation

        public virtual IReadOnlyList<byte> Buffer
        {
            get
            {
                // Buffer is readable only while the stream reports Created. After Dispose, Status
                // is Unknown and this throws.
                if (Status != CacheStatus.Created)
                    throw new InvalidOperationException($"Cannot read {nameof(Buffer)} when cache entry is not {CacheStatus.Created}.");

                return _cachingMemoryStream.ToArray();
            }
        }

        public virtual void Delete()
        {
            // The file is deleted first and the entry is then disposed, which clears the stream so
            // Status becomes Unknown.
            FileSystem.File.Delete(_fileName);
            Dispose(true);
        }

        public virtual string Filename
        {
            get
            {
                if (Status != CacheStatus.Saved)
                    throw new InvalidOperationException($"Cache entry should be {CacheStatus.Saved} to get the {nameof(Filename)}.");

                return _fileName;
            }
            protected set => _fileName = value;
        }

        public virtual IReadOnlyList<byte> IdBytes
        {
            get
            {
                if (Status != CacheStatus.Saved)
                    throw new InvalidOperationException($"Cannot read {nameof(IdBytes)} when cache entry is not {CacheStatus.Saved}.");

                // An entry opened from id bytes returns the caller's list here. Otherwise the
                // first call builds the list and later calls reuse it.
                if (_validIdBytes != null)
                    return _validIdBytes;

                IFileInfo fileInfo = FileSystem.FileInfo.New(Filename);
                string baseCacheFilename = fileInfo.Name.TrimEnd(Policy.CacheFileExtension);
                // Left-pads to MaximumBaseFileNameLength characters. For example, a 30-character
                // name with a maximum of 64 gets 34 padding characters, giving 4+64+4 bytes with a
                // 4-byte signature when each character encodes to one UTF-8 byte.
                string baseCacheFilenameWithPadding = baseCacheFilename.PadLeft(Policy.MaximumBaseFileNameLength, BaseFilePaddingChar);
                var idBytes = new List<byte>(IdBytesLength);

                idBytes.AddRange(Policy.IdBytesSignature);
                idBytes.AddRange(GetUtf8EncodedBytes(baseCacheFilenameWithPadding));
                idBytes.AddRange(Policy.IdBytesSignature);

                _validIdBytes = idBytes;
                return _validIdBytes;
            }
        }

        /// <summary>
        /// Falls back to Unknown once Dispose has nulled the caching stream.
        /// </summary>
        public virtual CacheStatus Status => _cachingMemoryStream?.CacheStatus ?? CacheStatus.Unknown;

        public virtual IStream Stream { get; protected set; }

        /// <summary>
        /// Clears the streams, file name and cached id, so after disposal Buffer, Filename and
        /// IdBytes all throw through the Status checks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDataCacheEntry implementation

        protected virtual void AssignFilename(string baseFileName)
        {
            // Builds the path the same way as InitializeFilename, but requires the file to exist,
            // so id bytes only open entries whose file is still on disk.
            _fileName = Path.Combine(Policy.CacheFileDirectory, baseFileName) + Policy.CacheFileExtension;
            if (!FileSystem.File.Exists(_fileName))
                throw new FileNotFoundException("File does not exist.", _fileName);
        }

        protected virtual bool ContainsInvalidFileNameChars(string value)
        {
            // True when any character of value is also in the platform's invalid file name set.
            return Path.GetInvalidFileNameChars().Intersect(value).Any();
        }

        protected virtual void CreateStream()
        {
            // Each entry owns exactly one stream. A second call throws instead of replacing it.
            if (_cachingMemoryStream != null)
                throw new InvalidOperationException("Stream already exists. Creating multiple streams is not allowed.");

            // External entries are built without a size threshold, while internal ones pass
            // Policy.InMemoryThresholdSize cast to int.
            if (_cacheEntryAccessMode == CacheEntryAccessMode.External)
            {
                _cachingMemoryStream = new CachingMemoryStream(FileSystem, _fileName);
            }
            else
            {
                _cachingMemoryStream = new CachingMemoryStream(FileSystem, _fileName, (int)Policy.InMemoryThresholdSize);
            }

            Stream = new FxStreamWrapper(_cachingMemoryStream);
        }

        protected virtual byte[] GetUtf8EncodedBytes(string value)
        {
            byte[] bytes = null;

            // The helper always throws, so the return below is reached only after a successful
            // encode.
            try
            {
                bytes = System.Text.Encoding.UTF8.GetBytes(value);
            }
            catch (ArgumentNullException innerEx)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(innerEx);
            }
            catch (System.Text.EncoderFallbackException innerEx)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(innerEx);
            }

            return bytes;
        }

        protected virtual void InitializeFilename(string prefix)
        {
            string random =
                new Random()
                    .Next(MinRandom, MaxRandom)
                    .ToString(RandomFormat);

            string currentUtcTime =
                DateTime.UtcNow.ToString(DateTimeFormat, CultureInfo.InvariantCulture);

            // Length is prefix.Length + 26 (two delimiters, 18-character timestamp, 6 digits); for
            // example, a 10-character prefix gives 36.
            string baseFilename = $"{prefix}{FieldDelimiter}{currentUtcTime}{FieldDelimiter}{random}";

            if (baseFilename.Length > Policy.MaximumBaseFileNameLength)
                throw new InvalidDataException($"BaseCacheFileName ({baseFilename}) length ({baseFilename.Length}) exceeded system limit of {Policy.MaximumBaseFileNameLength}.");

            _fileName = Path.Combine(Policy.CacheFileDirectory, baseFilename) + Policy.CacheFileExtension;

            // Checked separately because the directory and extension add to the base name length.
            if (_fileName.Length > Policy.MaximumFilePathLength)
                throw new InvalidDataException($"{nameof(Filename)} ({_fileName}) length ({_fileName.Length}) exceeded system limit of {Policy.MaximumFilePathLength}.");
        }

        /// <summary>
        /// Wraps every validation failure in InvalidDataException, one of the exception types
        /// DataFileCacheProvider.TryGetEntry turns into a false result.
        /// </summary>
        protected virtual void ThrowInvalidDataException(Exception innerEx)
        {
            throw new InvalidDataException(
                "An error occurred during validating the IdBytes which determined to be invalid and, therefore, there is no external cache entry and this is okay. "
                + "This error can be safely ignored, see inner exception for more details.",
                innerEx);
        }

        protected virtual void ThrowInvalidDataExceptionForUtf8Conversion(Exception innerEx)
        {
            throw new InvalidDataException(
                "An error was encountered while encoding or decoding UTF8 data since IdBytes provided here may not be a real IdBytes identifier to an external cache file and this error can be safely ignored, see inner exception for more details.",
                innerEx);
        }

        protected virtual string ValidateIdBytesAndExtractBaseCacheFilename(IReadOnlyList<byte> idBytes)
        {
            // Copied into an array so it can be sliced as a span.
            var inputIdBytes = new ReadOnlySpan<byte>(idBytes.ToArray());
            int signatureLength = Policy.IdBytesSignature.Count;
            string baseCacheFilename = null;

            try
            {
                // The length check runs first, so the slices below stay in range. With a 4-byte
                // signature and a maximum of 64, 72 bytes split as 0–3 signature, 4–67 name and
                // 68–71 signature.
                VerifyIdBytesLengthExpected(idBytes.Count);
                VerifyIdBytesStartWithSignature(inputIdBytes.Slice(ArrayStartIndex, signatureLength));
                VerifyIdBytesEndsWithSignature(inputIdBytes.Slice(signatureLength + Policy.MaximumBaseFileNameLength));

                ReadOnlySpan<byte> extractedBaseCacheFilenameBytes =
                    inputIdBytes.Slice(signatureLength, Policy.MaximumBaseFileNameLength);

                string actualUtf8EncodedBaseFilename = GetUtf8EncodedString(extractedBaseCacheFilenameBytes);
                // Removes only leading padding, since a valid name cannot contain the padding
                // character.
                baseCacheFilename = actualUtf8EncodedBaseFilename.TrimStart(BaseFilePaddingChar);
                VerifyBaseFileNameFormat(baseCacheFilename);
                if (ContainsInvalidFileNameChars(baseCacheFilename))
                    throw new InvalidDataException("Base file name contains invalid file name characters.");
            }
            catch (InvalidDataException ide)
            {
                ThrowInvalidDataException(ide);
            }
            catch (ArgumentOutOfRangeException aoore)
            {
                ThrowInvalidDataException(aoore);
            }
            catch (ArgumentException ae)
            {
                ThrowInvalidDataException(ae);
            }

            return baseCacheFilename;
        }

        protected virtual void ValidateInputsAndInitializeFilename(string prefix, IReadOnlyList<byte> idBytes)
        {
            // Exactly one of prefix and idBytes must be supplied. Both null throws here, and both
            // non-null throws in the prefix branch.
            if (prefix == null &&
                idBytes == null)
                throw new ArgumentNullException($"Both {nameof(prefix)} and {nameof(idBytes)} cannot be null.");

            if (prefix != null &&
                prefix.IsEmptyOrWhiteSpace())
                throw new ArgumentOutOfRangeException(nameof(prefix), "cannot be an empty or all-whitespace string.");

            if (prefix == null)
            {
                if (idBytes.Count == 0)
                    throw new ArgumentOutOfRangeException(nameof(idBytes), "cannot be empty.");

                string baseCacheFilename = ValidateIdBytesAndExtractBaseCacheFilename(idBytes);
                // Stored as given; the IdBytes getter returns this list unchanged.
                _validIdBytes = idBytes;
                AssignFilename(baseCacheFilename);
                // Marks the entry as opening an existing file, so CreateStream uses the
                // constructor without a threshold.
                _cacheEntryAccessMode = CacheEntryAccessMode.External;
            }
            else
            {
                if (idBytes != null)
                    throw new ArgumentException(nameof(idBytes), $"is expected to be null when valid {nameof(prefix)} is supplied.");

                if (prefix.Length > Policy.MaximumPrefixLength)
                    throw new ArgumentOutOfRangeException(nameof(prefix), $"length ({prefix.Length}) cannot exceed policy limit of {Policy.MaximumPrefixLength}.");

                if (ContainsInvalidFileNameChars(prefix))
                    throw new ArgumentException(nameof(prefix), "contains invalid file name characters.");

                InitializeFilename(prefix);
            }
        }

        protected virtual void VerifyBaseFileNameFormat(string baseFileName)
        {
            // Segments are counted from the end because the prefix may itself contain the
            // delimiter. For example, "a-b-D-T-R" has five segments and only the last three are
            // parsed.
            string[] segments = baseFileName.Split(FieldDelimiter);

            if (segments == null ||
                segments.Length < 4)
                throw new InvalidDataException("Base file name not in proper format.");

            // The time segment has nine digits, at most 235959999, which is below int.MaxValue, so
            // a well-formed value always parses.
            if (!int.TryParse(segments[segments.Length - 1], out _))
                throw new InvalidDataException("Base file name does not contain valid random number.");

            if (!int.TryParse(segments[segments.Length - 2], out _))
                throw new InvalidDataException("Base file name does not contain valid time format.");

            if (!int.TryParse(segments[segments.Length - 3], out _))
                throw new InvalidDataException("Base file name does not contain valid date format.");
        }

        protected virtual void VerifyIdBytesLengthExpected(int idBytesCount)
        {
            // Compares the whole input against the fixed layout size, so any other length is
            // rejected before slicing.
            if (IdBytesLength != idBytesCount)
                throw new InvalidDataException($"Actual IdBytes length ({idBytesCount}) is " +
                    $"not equal to the expected length ({IdBytesLength}).");
        }

        protected string GetUtf8EncodedString(ReadOnlySpan<byte> bytes)
        {
            string result = null;

            try
            {
                // Invalid byte sequences may be decoded to replacement characters rather than
                // throwing. The format and character checks that follow catch those names.
                result = System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            }
            catch (ArgumentNullException innerEx)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(innerEx);
            }
            catch (System.Text.DecoderFallbackException innerEx)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(innerEx);
            }
            catch (ArgumentException innerEx)
            {
                ThrowInvalidDataExceptionForUtf8Conversion(innerEx);
            }

            return result;
        }

        protected void VerifyIdBytesEndsWithSignature(ReadOnlySpan<byte> signature)
        {
            // The slice passed in is everything after the name field. With the correct length this
            // is exactly one signature.
            if (!signature.SequenceEqual(Policy.IdBytesSignature.ToArray()))
                throw new ArgumentException("IdBytes does not end with valid signature.");
        }

        protected void VerifyIdBytesStartWithSignature(ReadOnlySpan<byte> signature)
        {
            if (!signature.SequenceEqual(Policy.IdBytesSignature.ToArray()))
                throw new ArgumentException("IdBytes does not start with valid signature.");
        }

        protected virtual int IdBytesLength
        {
            get
            {
                // Two signatures plus the padded name field, for example 4*2 + 64 = 72.
                return Policy.IdBytesSignature.Count * 2 +
                    Policy.MaximumBaseFileNameLength;
            }
        }
    }
}
