/*
 * Registers an AutoMapper conversion that turns a step's filmstrip page metrics into a list of
 * (image, offset) pairs. The converter reads two metrics: a list of base64 cache keys and a
 * comma-separated offsets string. For each pair it fetches the image bytes from a data cache,
 * decodes them, resizes them and pairs them with the parsed offset. Missing metrics, mismatched
 * counts or any undecodable frame make the whole result null.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using SkiaSharp;
using System;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class FilmstripProfile : Profile
    {
        public override string ProfileName => "FilmstripProfile";

        public FilmstripProfile()
        {
            CreateMap<IStepResults, List<Tuple<SKImage, int>>>().ConvertUsing<FilmstripConverter>();
        }

        internal class FilmstripConverter : ITypeConverter<IStepResults, List<Tuple<SKImage, int>>>
        {
            public List<Tuple<SKImage, int>> Convert(IStepResults source, List<Tuple<SKImage, int>> destination, ResolutionContext context)
            {
                // The cache utility is built on every call from the provider and file system held
                // by the shared container singleton.
                var dataCacheUtility = DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider, TemporaryManualContainerSingleton.Instance.FileSystem);
                var resultList = new List<Tuple<SKImage, int>>();
                var pageMetrics = source.PageResult?.PageMetrics;

                if (pageMetrics == null)
                {
                    return null;
                }

                // Both metrics must be present, otherwise the result is null rather than an empty
                // list.
                if (!pageMetrics.TryGetValue("web-browser.results.page.metrics.filmstrip.list-filepaths", out List<string> listFilePathKeys) ||
                    !pageMetrics.TryGetValue("web-browser.results.page.metrics.filmstrip-offsets", out string filmstripOffsets))
                {
                    return null;
                }

                var offsets = filmstripOffsets.Split(',');
                // Key i pairs with offset i: three keys with "0,500,1000" gives three offsets,
                // while "0,500" against three keys returns null.
                if (listFilePathKeys.Count != offsets.Length)
                {
                    return null;
                }

                for (var i = 0; i < listFilePathKeys.Count; i++)
                {
                    var cacheKey = System.Convert.FromBase64String(listFilePathKeys[i]);
                    var imagedata = dataCacheUtility.GetDataFromCache(cacheKey);

                    // An offset that is not an integer skips that frame only, so the result can
                    // hold fewer entries than there are keys.
                    if (int.TryParse(offsets[i], out var offset))
                    {
                        using (var ms = new MemoryStream(imagedata))
                        using (SKBitmap decoded = SKBitmap.Decode(ms))
                        {
                            if (decoded == null)
                            {
                                // One undecodable frame discards any frames already built and
                                // returns null for the whole filmstrip.
                                return null;
                            }

                            // Every frame is scaled to a fixed 400x300, whatever the source aspect
                            // ratio.
                            using (var resized = decoded.Resize(new SKImageInfo(400, 300), SKFilterQuality.Medium))
                            {
                                // The SKImage is not disposed here; it passes to the caller with
                                // its offset.
                                SKImage image = SKImage.FromBitmap(resized);
                                resultList.Add(Tuple.Create(image, offset));
                            }
                        }
                    }
                }

                return resultList;
            }
        }
    }
}
