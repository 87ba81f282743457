/*
 * Holds one screenshot from a HAR log as a capture time and a data URL string. It reads and writes
 * them as a JSON object and can fill them with random values. The static part turns such a data
 * URL into a saved image. LoadBitmap cuts the text after the JPEG base64 marker and decodes it
 * into a memory stream. GetImageData wraps that stream in a bitmap, works out a target size from
 * the test and the film strip or final-on-error flags, and hands the image to
 * SyntheticNodeUtility.SaveImageCapture. A null or unreadable URL saves nothing.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.CaptureServer.Library;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;

using ILogger = MivoRia.Common.Interfaces.Core.ILogger;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    [SuppressMessage("Microsoft.Naming", "CA1702")]
    // The name reproduces the ValueTypeName.
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    // The name reproduces the ValueTypeName.
    public class HarScreenShot : IEquatable<HarScreenShot>, IJsonReaderWriter, IRandomize, IDisposable
    {
        #region Contants

        public const string ClassName = "HarScreenShot";

        /// <summary>
        /// Key given to RandomizeTime below; RandomizeUtility receives it together with the
        /// caller's parameters dictionary.
        /// </summary>
        public const string RandomizeTimeKey = "HarScreenShot.Time";

        public const string RandomizeDataUrlKey = "HarScreenShot.DataUrl";

        /// <summary>
        /// Write and Read both use these key names, so renaming one stops stored JSON from being
        /// read back.
        /// </summary>
        internal const string JsonKeyDataUrl = "dataUrl";
        internal const string JsonKeyTime = "time";

        /// <summary>
        /// LoadBitmap decodes only the text after the first match of this marker, found without
        /// regard to case, so "data:image/jpeg;base64,&lt;payload&gt;" yields "&lt;payload&gt;" and
        /// a URL lacking the marker yields no image.
        /// </summary>
        private const string DataUrlPrefix = @"jpeg;base64,";

        #endregion Constants

        #region Randomize

        /// <summary>
        /// Default range 1000 to 30000 for a random Time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTime = new RandomizeParameter(RandomizeTimeKey, 1000, 30000);

        /// <summary>
        /// Default parameter for a random DataUrl: English text with default case and the bounds
        /// 1000 and 9999.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDataUrl = new EnglishStringRandomizeParameter(RandomizeDataUrlKey, RandomizeStringCase.Default, 1000, 9999);

        #endregion Randomize

        #region Data

        [SuppressMessage("Microsoft.Design", "CA1056", Justification = @"Low priority, but this URL uses the .net type already")]
        public string DataUrl
        {
            get
            {
                return _dataUrl;
            }
            set
            {
                _dataUrl = value;
            }
        }

        /// <summary>
        /// Written to JSON as a long and narrowed back to int by Read.
        /// </summary>
        public int Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// Leaves DataUrl null and Time 0, the same state Clear produces.
        /// </summary>
        public HarScreenShot()
        {
        }

        [SuppressMessage(@"Microsoft.Design", @"CA1054", Justification = @"This URL uses the .net type already")]
        [SuppressMessage(@"Microsoft.Naming", @"CA1704", Justification = @"This URL parameter uses the .net type already")]
        public HarScreenShot(int time,
            string dataUrl)
        {
            this._time = time;
            this._dataUrl = dataUrl;
        }

        #endregion Data

        #region Implementation

        private string _dataUrl;
        private int _time;

        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool _hasDisposed;

        #endregion Implementation

        #region IJsonReaderWriter

        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>(5);
            writer = new JsonObject(dictionary);

            // Time is widened to long for the JSON integer value.
            dictionary[JsonKeyTime] = new JsonObject((long)_time);
            dictionary[JsonKeyDataUrl] = new JsonObject(_dataUrl);
        }

        /// <summary>
        /// Clear runs first, so a key missing from the JSON leaves its field at null or 0 rather
        /// than the old value. A reader whose DictionaryObject is null leaves the whole object
        /// cleared.
        /// </summary>
        public virtual void Read(JsonObject reader)
        {
            Clear();

            var dictionary = reader.DictionaryObject;

            if (null != dictionary)
            {
                JsonObject jsonObject;

                if (dictionary.TryGetValue(JsonKeyTime, out jsonObject))
                {
                    // The long is cast to int, so only values within int range come back as
                    // written.
                    _time = (int)jsonObject.IntegerObject;
                }

                // An empty string is treated like a missing key and DataUrl stays null.
                if (dictionary.TryGetValue(JsonKeyDataUrl, out jsonObject) && !string.IsNullOrEmpty(jsonObject.StringObject))
                {
                    _dataUrl = jsonObject.StringObject;
                }
            }
        }

        #endregion IJsonReaderWriter

        #region IEquatable<HarScreenShotDataObject>

        /// <summary>
        /// URLs are compared ordinally and case-sensitively, and two null URLs count as equal.
        /// </summary>
        public bool Equals(HarScreenShot other)
        {
            var result = string.Equals(_dataUrl, other._dataUrl, StringComparison.Ordinal) &&
                _time.Equals(other._time);

            return result;
        }

        #endregion IEquatable<HarScreenShotDataObject>

        #region IRandomize

        /// <summary>
        /// Both fields are replaced, each drawn through RandomizeUtility from the caller's
        /// parameters and this class's default parameter.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _dataUrl = RandomizeUtility.RandomString(parameters, RandomizeDataUrl);
            _time = RandomizeUtility.RandomInt(parameters, RandomizeTime);
        }

        #endregion IRandomize

        #region Clear

        public virtual void Clear()
        {
            _dataUrl = null;
            _time = 0;
        }

        #endregion Clear

        #region GetImageData

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = @"I Just Want To Catch Them All ...")]
        // There are a lot of bugs that need to be caught ...

        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public static void GetImageData
        (
            SyntheticNodeTest test,
            CaptureFileData captureFileData,
            string dataUrl,
            int time,
            IScreenShotResultsData resultsData,
            bool isFilmStrip,
            bool isFinalOnError,
            ILogger log
        )
        {
            // A null URL saves nothing, the same outcome as a URL LoadBitmap cannot decode.
            if (null == dataUrl)
            {
                return;
            }

            // The stream lives until the end of this using block, so the bitmap built on it is
            // used and disposed inside it.
            using (var memoryStream = LoadBitmap(dataUrl, log))
            {
                if (null == memoryStream)
                {
                    return;
                }

                // The Bitmap constructor sits outside the try, so an exception it throws on a
                // stream that is not an image reaches the caller.
                using (var bitmacp_ = new Bitmap(memoryStream))
                {
                    if (null == bitmacp_)
                    {
                        return;
                    }

                    Image image;

                    try
                    {
                        image = (Image)bitmacp_;
                        // The test's own size is the starting point; zero or negative values fall
                        // back to the viewport size.
                        int imageWidth_ = test.Width;
                        int imageHeight_ = test.Height;

                        if (0 >= imageWidth_)
                        {
                            imageWidth_ = SyntheticNodeUtility.ViewPortWidth;
                        }

                        if (0 >= imageHeight_)
                        {
                            imageHeight_ = SyntheticNodeUtility.ViewPortHeight;
                        }

                        // A film strip frame not taken on error gets the fixed film strip size
                        // whatever the test size. When neither flag is set, the size worked out
                        // here goes unused.
                        if (!isFinalOnError)
                        {
                            if (isFilmStrip)
                            {
                                imageWidth_ = SyntheticNodeUtility.SnapshotFilmStripWidth;
                                imageHeight_ = SyntheticNodeUtility.SnapshotFilmStripHeight;
                            }
                        }
                        else
                        {
                            // Example: test size 1280 by 1024, the height already at or above the
                            // minimum, and a factor of 50 give 1280*50/100 = 640 by 1024*50/100 =
                            // 512. A factor of zero or below skips the scaling.
                            imageHeight_ = Math.Max(imageHeight_, SyntheticNodeUtility.SnapshotFinalOnErrorHeight);
                            var snapshotFinalOnErrorScaleDownFactor = SyntheticNodeUtility.SnapshotFinalOnErrorScaleDownFactor;
                            if (0 < snapshotFinalOnErrorScaleDownFactor)
                            {
                                imageWidth_ = (int)(imageWidth_ * snapshotFinalOnErrorScaleDownFactor / 100);
                                imageHeight_ = (int)(imageHeight_ * snapshotFinalOnErrorScaleDownFactor / 100);
                            }
                        }

                        // A film strip frame or a frame taken on error becomes a thumbnail at the
                        // size worked out above; every other case saves the decoded bitmap at its
                        // own pixel size.
                        var isThumbnail_ = isFilmStrip || isFinalOnError;

                        if (isThumbnail_)
                        {
                            // The callback never asks to abort, so the thumbnail is always
                            // completed. It is a new Image apart from the bitmap.
                            image = bitmacp_.GetThumbnailImage(imageWidth_, imageHeight_, GetThumbnailImageAbort, IntPtr.Zero);
                        }

                        SyntheticNodeUtility.SaveImageCapture(image, resultsData, captureFileData, time, isFilmStrip, true, log);

                        if (isThumbnail_)
                        {
                            // Only the thumbnail is disposed here; when no thumbnail was made,
                            // image is the bitmap itself, which the using block disposes.
                            ObjectUtility.SafeDispose(ref image);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while sizing or saving ends the call quietly, and nothing is
                        // written to log.
                        return;
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Returns a stream the caller must dispose. Returns null for a null URL, a missing marker,
        /// or text that is not valid base64; the last case logs the exception when log is not null.
        /// </summary>
        public static MemoryStream LoadBitmap(string dataUrl, ILogger log)
        {
            if (null == dataUrl)
            {
                return null;
            }

            var index_ = dataUrl.IndexOf(DataUrlPrefix, StringComparison.OrdinalIgnoreCase);

            if (-1 == index_)
            {
                return null;
            }

            var data_ = dataUrl.Substring(index_ + DataUrlPrefix.Length);

            try
            {
                var dataBytes_ = Convert.FromBase64String(data_);

                return new MemoryStream(dataBytes_);
            }
            catch (Exception exception_)
            {
                if (null != log)
                {
                    log.Exception(exception_);
                }
            }

            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1024", Justification = @"It has to be a function ...")]
        // With a return type it can only be a function
        public static bool GetThumbnailImageAbort()
        {
            return false;
        }

        #endregion GetImageData

        #region IDisposable

        /// <summary>
        /// On the finalizer path disposing is false, so Clear is skipped and only the URL is
        /// dropped; either path sets _hasDisposed so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_hasDisposed)
            {
                if (disposing)
                {
                    Clear();
                }

                _dataUrl = null;

                _hasDisposed = true;
            }
        }

        ~HarScreenShot()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // With the state already released, the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
