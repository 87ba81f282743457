/*
 * Holds the aggregate counts and byte totals for one page load, together with the client weighting
 * used to score it. The nullable fields stay null until something sets them; PageSpeedInput fills
 * them with running sums, and Clear returns them to null.
 */
using System.Collections.Generic;

using MivoRia.Common.Core.Trace;
using MivoRia.Common.Core.Text;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Database;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;


namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public class PageSpeedInputInformation
    {
        public int? CountHosts { get; set; }
        public int? CountResources { get; set; }
        public int? CountResourcesCss { get; set; }
        public int? CountResourcesJavaScript { get; set; }
        public int? CountStaticResources { get; set; }
        public long? TotalRequestBytes { get; set; }
        public long? TotalResponseBytes { get; set; }
        public long? TotalResponseBytesCss { get; set; }
        public long? TotalResponseBytesFlash { get; set; }
        public long? TotalResponseBytesHtml { get; set; }
        public long? TotalResponseBytesImage { get; set; }
        public long? TotalResponseBytesJavaScript { get; set; }
        public long? TotalResponseBytesOther { get; set; }
        public long? TotalResponseBytesText { get; set; }

        /// <summary>
        /// The default constructor and Clear each create a fresh default instance, so weights
        /// customised here survive only until the next Clear.
        /// </summary>
        public PageSpeedClientCharacteristics ClientCharacteristics { get; set; }

        /// <summary>
        /// Sums HTML, text, CSS and JavaScript bytes, treating null as 0; for example, HTML 1,000,
        /// CSS null, JavaScript 500 and text null give 1,500.
        /// </summary>
        public long TotalResponseBytesCompressible
        {
            get
            {
                return (TotalResponseBytesHtml.GetValueOrDefault() + TotalResponseBytesText.GetValueOrDefault()
                            + TotalResponseBytesCss.GetValueOrDefault() + TotalResponseBytesJavaScript.GetValueOrDefault());
            }
        }

        public PageSpeedInputInformation()
        {
            ClientCharacteristics = new PageSpeedClientCharacteristics();
        }
        /// <summary>
        /// Copies only the host and resource counts, the static count and the two byte totals. The
        /// per-type counts and totals stay null, and ClientCharacteristics refers to the same
        /// object as the source's instead of a copy.
        /// </summary>
        public PageSpeedInputInformation(PageSpeedInputInformation copyFrom)
        {
            CountHosts = copyFrom.CountHosts;
            CountResources = copyFrom.CountResources;
            CountStaticResources = copyFrom.CountStaticResources;
            TotalRequestBytes = copyFrom.TotalRequestBytes;
            TotalResponseBytes = copyFrom.TotalResponseBytes;
            ClientCharacteristics = copyFrom.ClientCharacteristics;
        }

        public void Clear()
        {
            CountHosts = null;
            CountResources = null;
            CountResourcesCss = null;
            CountResourcesJavaScript = null;
            CountStaticResources = null;
            TotalRequestBytes = null;
            TotalResponseBytes = null;
            TotalResponseBytesCss = null;
            TotalResponseBytesFlash = null;
            TotalResponseBytesHtml = null;
            TotalResponseBytesImage = null;
            TotalResponseBytesJavaScript = null;
            TotalResponseBytesOther = null;
            TotalResponseBytesText = null;
            ClientCharacteristics = new PageSpeedClientCharacteristics();
        }
    }
}
