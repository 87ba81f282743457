/*
 * Registers an AutoMapper conversion from a step's results to a System.Drawing Image holding its
 * screenshot. The converter reads a byte-list cache key from the page metrics. It fetches the
 * image bytes through a data cache utility built from the shared container's cache provider and
 * file system, then decodes them. No page metrics, no key or no cached data each give null instead
 * of an image.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class ScreenshotProfile : Profile
    {

        public override string ProfileName => nameof(ScreenshotProfile);

        public ScreenshotProfile()
        {
            CreateMap<IStepResults, Image>()
                .ConvertUsing<ScreenshotConverter>();
        }

        internal class ScreenshotConverter : ITypeConverter<IStepResults, Image>
        {
            public Image Convert(IStepResults source, Image destination, ResolutionContext context)
            {
                // Built on each conversion from the singleton's current cache provider and file
                // system.
                IDataCacheUtility dataUtility = DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider
                    , TemporaryManualContainerSingleton.Instance.FileSystem);
                IReadOnlyDictionary<string, object> dTax = source.PageResult?.PageMetrics;
                if (dTax == null)
                {
                    return null;
                }

                IReadOnlyList<byte> screenshotCacheKey;
                // The value under this key is read as a list of bytes and passed to the cache as a
                // lookup key, not opened as a path.
                if (!dTax.TryGetValue<IReadOnlyList<byte>>("web-browser.results.page.metrics.screenshot.filepath", out screenshotCacheKey))
                {
                    return null;
                }
                byte[] imageData = dataUtility.GetDataFromCache(screenshotCacheKey.ToArray());
                if (imageData == null)
                {
                    return null;
                }

                Image image = null;
                // The stream is not closed because GDI+ needs the source stream for the lifetime
                // of an Image created by FromStream. Data that cannot be decoded makes FromStream
                // throw.
                MemoryStream ms = new MemoryStream(imageData);
                image = Image.FromStream(ms);

                return image;
            }

        }
    }
}
