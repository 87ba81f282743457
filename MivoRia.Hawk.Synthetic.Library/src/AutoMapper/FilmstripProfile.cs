using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Policies;
using Mono.Unix;
using Mono.Unix.Native;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Maps step results to the list of filmstrip images with their time offsets
    /// </summary>
    public class FilmstripProfile : Profile
    {
        public override string ProfileName => nameof(FilmstripProfile);

        public FilmstripProfile()
        {
            CreateMap<IStepResults, List<Tuple<Image, int>>>()
               .ConvertUsing<FilmstripConverter>();
        }

        /// <summary>
        /// Converter for the filmstrip
        /// (Used to convert the cached filmstrip images and their offsets from the page metrics to a list of
        /// images with their time offsets)
        /// </summary>
        internal class FilmstripConverter : ITypeConverter<IStepResults, List<Tuple<Image, int>>>
        {
            public List<Tuple<Image, int>> Convert(IStepResults source, List<Tuple<Image, int>> destination, ResolutionContext context)
            {
                // Frame bytes are looked up in the data cache; the page metrics hold only base64
                // cache keys.
                var dcu = DataCacheUtilityFactory.Create(TemporaryManualContainerSingleton.Instance.DataCacheProvider,
                    TemporaryManualContainerSingleton.Instance.FileSystem);

                List<Tuple<Image, int>> list = new List<Tuple<Image, int>>();
                var filmStripListDictionary = source.PageResult?.PageMetrics;

                // Null, not an empty list, marks missing or inconsistent filmstrip data.
                if (filmStripListDictionary == null)
                    return null;

                if (!filmStripListDictionary.TryGetValue("web-browser.results.page.metrics.filmstrip.list-filepaths",
                        out List<string> imagesFilepathHashList8) ||
                    !filmStripListDictionary.TryGetValue("web-browser.results.page.metrics.filmstrip-offsets",
                        out string filmstripOffsets))
                {
                    return null;
                }

                var offsetList = filmstripOffsets.Split(',');

                // Paths and offsets pair up by index, so a count mismatch rejects the whole
                // filmstrip.
                if (imagesFilepathHashList8.Count != offsetList.Length)
                    return null;

                for (int i = 0; i < imagesFilepathHashList8.Count; i++)
                {
                    var img = System.Convert.FromBase64String(imagesFilepathHashList8[i]);
                    var imgArr = dcu.GetDataFromCache(img);

                    // A frame whose offset is not an integer is skipped, so the result can hold
                    // fewer frames than paths.
                    if (int.TryParse(offsetList[i], out int time))
                    {
                        Image obAsImage = null;
                        // The stream is left open after decoding; GDI+ images usually expect
                        // their source stream to stay open for the image's life.
                        var ms = new MemoryStream(imgArr);
                        obAsImage = Image.FromStream(ms);
                        
                        list.Add(Tuple.Create<Image, int>(obAsImage, time));
                    }

                }

                return list;
            }
        }
    }
}
