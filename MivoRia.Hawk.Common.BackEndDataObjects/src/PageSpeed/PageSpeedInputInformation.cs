/*
 * Holds page-level input statistics: host and resource counts, request and response byte totals
 * broken down by content type, and client characteristics. A null value means the figure was never
 * set.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    public class PageSpeedInputInformation
    {
        /// <summary>
        /// Sums the HTML, text, CSS and JavaScript totals, treating null as 0; e.g. Html 1000, Css
        /// null and JavaScript 500 give 1500. The result is never null.
        /// </summary>
        public long TotalResponseBytesCompressible => (
            (TotalResponseBytesHtml ?? 0)
            + (TotalResponseBytesText ?? 0)
            + (TotalResponseBytesCss ?? 0)
            + (TotalResponseBytesJavaScript ?? 0));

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

        public PageSpeedClientCharacteristics ClientCharacteristics { get; set; }


        /// <summary>
        /// Starts with a fresh ClientCharacteristics instance.
        /// </summary>
        public PageSpeedInputInformation()
        {
            ClientCharacteristics = new PageSpeedClientCharacteristics();
        }

        /// <summary>
        /// Copies the host, resource and static counts, the two overall byte totals and
        /// ClientCharacteristics; the per-type totals and the CSS/JavaScript counts stay null.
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

        /// <summary>
        /// Resets the same five values as the copy constructor and replaces the characteristics;
        /// the per-type totals keep their values.
        /// </summary>
        public void Clear()
        {
            CountHosts = null;
            CountResources = null;
            CountStaticResources = null;
            TotalRequestBytes = null;
            TotalResponseBytes = null;
            ClientCharacteristics = new PageSpeedClientCharacteristics();
        }
    }
}
