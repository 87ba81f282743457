/*
 * Registers an AutoMapper conversion that turns step results into a SkiaSharp image. The converter
 * finds a screenshot entry in the page metrics and uses its stored bytes as a cache key. It reads
 * the cached data through a utility built from the shared container's cache provider and file
 * system, then decodes that data into a bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using SkiaSharp;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class ScreenshotProfile : Profile  
    {
        public override string ProfileName => nameof(ScreenshotProfile);

        public ScreenshotProfile()
        {
            CreateMap<IStepResults, SKImage>()
                .ConvertUsing<ScreenshotConverter>();
        }

        internal class ScreenshotConverter : ITypeConverter<IStepResults, SKImage>  
        {
            public SKImage Convert(IStepResults source, SKImage destination, ResolutionContext context)
            {
                IDataCacheUtility provider = DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider,TemporaryManualContainerSingleton.Instance.FileSystem);
                // The method returns null rather than throwing at each stage that comes up empty:
                // no page metrics, no screenshot entry, no cached bytes, or bytes that do not
                // decode into a bitmap.
                IReadOnlyDictionary<string, object> testResults = source.PageResult?.PageMetrics;
                if (testResults is null)
                    return null;
                if (!testResults.TryGetValue("web-browser.results.page.metrics.screenshot.filepath",
                    out IReadOnlyList<byte> screenshotFilePath))
                    return null;
                // The stored byte list is copied to an array because the cache lookup takes the
                // key as byte[].
                byte[] cacheData = provider.GetDataFromCache(screenshotFilePath.ToArray());
                if (cacheData == null)
                    return null;

                using MemoryStream ms = new MemoryStream(cacheData);
                using SKBitmap bitmap = SKBitmap.Decode(ms);  
                if (bitmap == null)
                    return null;
                return SKImage.FromBitmap(bitmap);

            }
        }
    }
}
