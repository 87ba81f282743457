/*
 * Encodes SkiaSharp screenshots as JPEG at a fixed quality and attaches them to synthetic test
 * results. SaveImageCapture encodes the image and wraps the bytes in an ImageCaptureData. It then
 * either appends that as a filmstrip frame or stores it as the final image on both the capture
 * file data and the results data. ConvertImageCaptureData builds the snapshot object that both
 * paths hand to the results. ResizeJpegImageForFilmstrip separately scales an image to a fixed
 * thumbnail and writes its JPEG bytes to a stream the caller supplies.
 */
using System;
using System.IO;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects
{
    public static class SyntheticNodeImageUtility
    {
        #region --[ Constants ]--

        /// <summary>
        /// Filmstrip thumbnails are scaled to exactly this size whatever the source shape, so
        /// aspect ratio is not kept: a 1920x1080 capture becomes 200x150.
        /// </summary>
        private const int ScreenshotFilmstripWidth = 200;
        private const int ScreenshotFilmstripHeight = 150;
        /// <summary>
        /// JPEG quality on the 0-100 encoder scale, shared by the thumbnail path and the full
        /// capture path.
        /// </summary>
        private const int ScreenshotJpegQuality = 40;
        private const SkiaSharp.SKEncodedImageFormat JpegImageFormat = SkiaSharp.SKEncodedImageFormat.Jpeg;

        #endregion

        #region --[ Methods ]--

        /// <summary>
        /// Writes the encoded thumbnail at the stream's current position and leaves the stream open
        /// and unrewound, so the caller owns positioning and disposal.
        /// </summary>
        public static void ResizeJpegImageForFilmstrip(SkiaSharp.SKImage image, Stream stream)
        {
            using (SkiaSharp.SKBitmap originalBmp = SkiaSharp.SKBitmap.FromImage(image))
            {
                // Create a resized verion of it
                using (SkiaSharp.SKBitmap bitmapResized = new SkiaSharp.SKBitmap(ScreenshotFilmstripWidth, ScreenshotFilmstripHeight, false))
                {
                    // Resamples the whole source bitmap into the fixed-size target with high
                    // filter quality; the target bitmap is what gets encoded, not the original.
                    originalBmp.ScalePixels(bitmapResized, SkiaSharp.SKFilterQuality.High);

                    using (SkiaSharp.SKImage imageResized = SkiaSharp.SKImage.FromBitmap(bitmapResized))
                    using (SkiaSharp.SKData data = imageResized.Encode(JpegImageFormat, ScreenshotJpegQuality))
                    {
                        data.SaveTo(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true with imageCaptureData filled on success. On an exception it logs, nulls the
        /// out value and returns false. If the capture file refuses a filmstrip frame it also
        /// returns false, but the out value is still the built object.
        /// </summary>
        public static bool SaveImageCapture(SkiaSharp.SKImage image, IScreenShotResultsData resultsData, CaptureFileData captureFileData, int timeOffsetMSec, bool isFilmStrip, ILogger log, out ImageCaptureData imageCaptureData)
        {
            imageCaptureData = null;
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    using (SkiaSharp.SKData data = image.Encode(JpegImageFormat, ScreenshotJpegQuality))
                    {
                        data.SaveTo(stream);
                        // The encoded bytes are copied out of the memory stream into an array of
                        // exactly the stream's length, reading from position 0 after the write.
                        byte[] tempPicture = new byte[stream.Length];
                        stream.Position = 0;
                        stream.Read(tempPicture, 0, tempPicture.Length);

                        imageCaptureData = new ImageCaptureData();
                        imageCaptureData.FormatType = CaptureServerUtility.ImageFormatType.Jpeg;
                        // Dimensions are narrowed to ushort, so a side longer than 65535 pixels
                        // would not survive the cast intact.
                        imageCaptureData.Width = (ushort)image.Width;
                        imageCaptureData.Height = (ushort)image.Height;
                        imageCaptureData.ImageData = tempPicture;
                        if (isFilmStrip)
                        {
                            // The frame's SubId is the number of filmstrip frames already held,
                            // read before this frame is added.
                            imageCaptureData.SubId = (ushort)captureFileData.CountImageFilmStripCaptureData;
                            imageCaptureData.TimeOffsetMSec = timeOffsetMSec;
                            // When the capture file rejects the frame, the results data is left
                            // untouched so the two stay consistent.
                            if (!captureFileData.AddImageFilmStripData(imageCaptureData)) return false;
                            resultsData.AddFilmStripImage(ConvertImageCaptureData(imageCaptureData));
                            return true;
                        }

                        // The final image is stamped with the results' total time; the
                        // timeOffsetMSec argument is not used on this path.
                        imageCaptureData.TimeOffsetMSec = resultsData.TotalTimeMSec;
                        captureFileData.ImageFinalCaptureData = imageCaptureData;
                        SyntheticNodeSnapshotImageData synImage = ConvertImageCaptureData(imageCaptureData);
                        resultsData.FinalImage = synImage;
                    }
                    return true;

                }
                catch (Exception ex)
                {
                    // Clears any object built before the failure so the caller never receives a
                    // half-filled capture.
                    imageCaptureData = null;
                    log.Exception(ex);
                }

                finally { stream.Close(); }
                // Reached only after an exception was caught and logged; every success path has
                // already returned.
                return false;
            }
        }

        /// <summary>
        /// The snapshot copies SubId, height, width and time offset, and keeps a reference to the
        /// same ImageCaptureData instance.
        /// </summary>
        private static SyntheticNodeSnapshotImageData ConvertImageCaptureData(ImageCaptureData imageCaptureData)
        {
            SyntheticNodeSnapshotImageData out_image = new SyntheticNodeSnapshotImageData(imageCaptureData.SubId, imageCaptureData.Height, imageCaptureData.Width, imageCaptureData.TimeOffsetMSec);
            out_image.ImageCapture = imageCaptureData;
            return out_image;
        }
        #endregion
    }
}
