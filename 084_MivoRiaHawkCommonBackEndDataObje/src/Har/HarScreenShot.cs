using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    /// <summary>
    ///    Represents a HarData object of type ScreenShot.
    /// </summary>
    public class HarScreenShot : IEquatable<HarScreenShot>, IJsonReaderWriter, IRandomize, IDisposable
    {
        #region Public Members

        /// <summary>
        /// The class name is labeled as HarScreenShot.
        /// </summary>
        public const string ClassName = "HarScreenShot";

        /// <summary>
        /// For RandomizeTime, the key is labeled as "HarScreenShot.Time".
        /// </summary>
        public const string RandomizeTimeKey = "HarScreenShot.Time";

        /// <summary>
        /// For RandomizeDataUrl, the key is labeled as "HarScreenShot.DataUrl".
        /// </summary>
        public const string RandomizeDataUrlKey = "HarScreenShot.DataUrl";

        #endregion

        #region Internal Members

        internal const string JsonKeyDataUrl = "dataUrl";
        internal const string JsonKeyTime = "time";

        #endregion

        #region Private Constant Members

        /// <summary>
        /// Matched case-insensitively anywhere in the string, and everything after the first match
        /// is decoded as base64. Text before it, such as "data:image/", is skipped. A URL without
        /// "jpeg;base64," is never decoded.
        /// </summary>
        private const string DataUrlPrefix = "jpeg;base64,";

        #endregion

        #region Private Members

        /// <summary>
        /// Random times fall between 1000 and 30000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTime = new RandomizeParameter(RandomizeTimeKey, 1000L, 30000L);
        private static readonly RandomizeParameter RandomizeDataUrl = new EnglishStringRandomizeParameter(RandomizeDataUrlKey);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the DataUrl.
        /// </summary>
        /// <value>
        /// The DataUrl.
        /// </value>
        public string DataUrl { get => _dataUrl; set => _dataUrl = value; }

        /// <summary>
        /// Gets or sets the Time.
        /// </summary>
        /// <value>
        /// The Time.
        /// </value>
        public int Time { get => _time; set => _time = value; }

        #endregion

        #region Protected Members

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public virtual void Clear()
        {
            _dataUrl = null;
            _time = 0;
        }
        #endregion

        /// <summary>
        /// Release all resources used by this IDisposable object
        /// </summary>
        protected virtual void Dispose( Boolean disposing)
        {
            // Repeated Dispose calls, including the one from the finalizer after an explicit
            // Dispose, do nothing.
            if ( !_hasDisposed)
            {
                if (disposing)
                {
                    //First: clear all values on this instance
                    Clear();
                }

                //Second: free the fields the instance is holding
                _dataUrl = null;

                _hasDisposed = true;
            }
        }

        /// <summary>
        /// This is the destructor
        /// </summary>
        ~HarScreenShot()
        {
            // Only do minimally required operations. This part of code executed by the finalizer thread. 
            Dispose(false);
        }

        /// <summary>
        /// Release all resources used by this IDisposable object
        /// </summary>
        public void Dispose()
        {
            // First: do the operations of this instance.
            Dispose(true);

            // Second: release ownership of this instance.
            GC.SuppressFinalize(this);
        }

        #region Private Members

        private string _dataUrl;

        private int _time;

        private bool _hasDisposed = false;

        #endregion
        #region Constructor

        /// <summary>
        /// Create a new instance of the HarScreenShot type object.
        /// </summary>
        public HarScreenShot()
        {
        }

        /// <summary>
        /// Create a new instance of the HarScreenShot type object.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="dataUrl"></param>
        public HarScreenShot(Int32 time, String dataUrl)
        {
            _time = time;
            _dataUrl = dataUrl;
        }

        #endregion

        /// <summary>
        /// JsonObject to this instance.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> jsonObject;
            writer = new JsonObject(jsonObject = new Dictionary<string, JsonObject>(5));
            // Time is stored as a long, and Read casts it back to int. A value outside the int
            // range wraps in an unchecked context.
            jsonObject[JsonKeyTime] = new((long)_time);
            jsonObject[JsonKeyDataUrl] = new(_dataUrl);
        }

        /// <summary>
        /// Read JsonObject and assign values to this instance.
        /// </summary>
        public virtual void Read(JsonObject reader)
        {
            // Reset first, so keys absent from the JSON read back as null and 0 instead of keeping
            // earlier values.
            Clear();
            IDictionary<String, JsonObject> _jsonObject;
            // A reader that is not a JSON object leaves the instance cleared.
            if (null != (_jsonObject = reader.DictionaryObject))
            {
                JsonObject _subJsonObject;

                if (_jsonObject.TryGetValue(JsonKeyTime, out _subJsonObject))
                    _time = (int)_subJsonObject.IntegerObject;

                // A missing or empty dataUrl leaves the field null, so an empty string does not
                // round-trip.
                if (_jsonObject.TryGetValue(JsonKeyDataUrl, out _subJsonObject) && !String.IsNullOrEmpty(_subJsonObject.StringObject))
                {
                    _dataUrl = _subJsonObject.StringObject;
                }
            }

        }

        public bool Equals( HarScreenShot other)
        {
            // other must be non-null. The data URLs are compared by ordinal, case-sensitive
            // comparison.
            Boolean same = String.Equals(_dataUrl, other._dataUrl, StringComparison.Ordinal) && _time.Equals(other._time);
            return same;
        }

        /// <summary>
        /// For the default "HarScreenShot" randomization key, key name match are case-insensitive, others are case-sensitive.
        /// </summary>
        /// <param name="parameters"></param>
        public virtual void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            _dataUrl = RandomizeUtility.RandomString(parameters, RandomizeDataUrl);
            _time = RandomizeUtility.RandomInt(parameters, RandomizeTime);
        }

        /// <summary>
        /// Windows-only because it decodes and scales with System.Drawing.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void GetImageData(SyntheticNodeTest test, CaptureFileData captureFileData, string dataUrl, Int32 time, IScreenShotResultsData resultsData, Boolean isFilmStrip, Boolean isFinalOnError, ILogger log)
        {

            if (null == dataUrl)
                return;

            // Create img element from base64 snapshot data
            using (MemoryStream memoryStream = LoadBitmap(dataUrl, log))
            {
                // Null means the text had no jpeg prefix or was not valid base64, so nothing is
                // saved.
                if (null == memoryStream)
                    return;

                using (Bitmap bmp = new(memoryStream))
                {
                    if (null == bmp)
                        return;

                    // Any failure while scaling or saving is swallowed, so the caller gets no
                    // signal that the frame was not saved.
                    try
                    {
                        // Scale the image for film strip if necessary
                        Image scaledImage = bmp;

                        Int32 width = test.Width;
                        Int32 height = test.Height;
                        // A zero or negative test size falls back to the default viewport size.
                        if (!(0 < width))
                            width = SyntheticNodeUtility.ViewPortWidth;
                        if (!(0 < height))
                            height = SyntheticNodeUtility.ViewPortHeight;
                        if (!isFinalOnError)
                        {
                            if (isFilmStrip)
                            {
                                width = SyntheticNodeUtility.SnapshotFilmStripWidth;
                                height = SyntheticNodeUtility.SnapshotFilmStripHeight;
                            }
                        }
                        else
                        {
                            // Raise the height to at least the final-on-error minimum before the
                            // percentage is applied.
                            height = Math.Max(height, SyntheticNodeUtility.SnapshotFinalOnErrorHeight);
                            Double scaleDown = SyntheticNodeUtility.SnapshotFinalOnErrorScaleDownFactor;
                            if (0 < scaleDown)
                            {
                                // The factor is a percentage, so a width of 1280 with a factor of
                                // 50 gives 640. A factor of zero or less leaves both sizes as they
                                // are.
                                width = (Int32)((width * scaleDown) / 100);
                                height = (Int32)((height * scaleDown) / 100);
                            }
                        }

                        // Film-strip frames and final-on-error frames are thumbnailed at the size
                        // worked out above. Every other capture is saved at its decoded size.
                        Boolean doScaleDown = isFilmStrip || isFinalOnError;
                        if (doScaleDown)
                            scaledImage = bmp.GetThumbnailImage(width, height, GetThumbnailImageAbort, IntPtr.Zero);

                        SyntheticNodeUtility.SaveImageCapture(scaledImage, resultsData, captureFileData, time, isFilmStrip, true, log);

                        // Only a thumbnail is a new image that needs disposing here. Otherwise
                        // scaledImage is bmp, which the using block disposes.
                        if (doScaleDown)
                            ObjectUtility.SafeDispose(ref scaledImage);
                    }
                    catch (Exception)
                    {
                        // Do nothing
                    }
                }

            }

        }

        public static MemoryStream LoadBitmap(String dataUrl, ILogger log)
        {
            if (null == dataUrl)
                return null;

            // Extract base64 from data:image/jpeg;base64,
            Int32 index = dataUrl.IndexOf(DataUrlPrefix, StringComparison.OrdinalIgnoreCase);
            if (-1 == index)
                return null;

            String base64 = dataUrl.Substring(index + DataUrlPrefix.Length);
            try
            {
                // Invalid base64 throws here; it is logged, and null is returned.
                Byte[] bytes = Convert.FromBase64String(base64);
                return new MemoryStream(bytes);
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Always returning false means thumbnail generation is never cut short.
        /// </summary>
        public static bool GetThumbnailImageAbort()
        {
            return false;
        }

    }
}
