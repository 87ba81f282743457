/*
 * Holds an image's pixel size, if known, and derives a validity flag and a tracking-pixel guess
 * from it. The parameterless constructor leaves both dimensions unset.
 */
using System.Collections.Generic;
using System.Drawing;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public class PageSpeedImage
    {
        #region Private Members
        private int? _height;
        private int? _width;
        #endregion

        #region Public Properties
        public int Height { get { return (_height.GetValueOrDefault()); } }
        /// <summary>
        /// Unset dimensions read as 0, so an image with no size also counts as at most 1x1 here.
        /// </summary>
        public bool IsLikelyTrackingPixel { get { return (1 >= Height && Width <= 1); } }
        public bool IsValid { get { return (_height.HasValue && _width.HasValue); } }
        public int Width { get { return (_width.GetValueOrDefault()); } }
        #endregion

        #region Constructor(s)
        public PageSpeedImage()
        { }

        public PageSpeedImage(Size imageSize)
        {
            _height = imageSize.Height;
            _width = imageSize.Width;
        }
        #endregion
    }
}
