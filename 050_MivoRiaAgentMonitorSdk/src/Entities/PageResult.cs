/*
 * Records browser page-load milestones and a final screenshot for one step, and flattens them into
 * the PageMetrics dictionary under fixed string keys. Timestamps equal to Timestamp.Invalid and a
 * null screenshot are left out, so consumers see only the milestones that were captured.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    public class PageResult : IPageResult
    {
        #region Public Properties

        public Timestamp AboveTheFoldTimestamp { get; set; }

        public byte[] FinalScreenShotRawData { get; set; }

        public Timestamp DocumentCompleteTimestamp { get; set; }

        public Timestamp DomContentLoadedTimestamp { get; set; }

        public Timestamp DomInteractiveTimestamp { get; set; }

        public Timestamp DomTimestamp { get; set; }

        public Timestamp NavigationStartTimestamp { get; set; }

        public Timestamp StartRenderingTimestamp { get; set; }

        public Timestamp TitleTimestamp { get; set; }

        public Timestamp FirstPaint { get; set; }

        public Timestamp FirstContentfulPaint { get; set; }

        /// <summary>
        /// Built on the first read and cached in PageMetricsDataStore; assigning a property
        /// afterwards leaves the returned dictionary unchanged, so all milestones must be set
        /// before that first read. For instance, a result with only NavigationStartTimestamp and
        /// FirstPaint set produces exactly those two keys.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> PageMetrics
        {
            get
            {
                if (PageMetricsDataStore == null)
                {
                    PageMetricsDataStore = new Dictionary<string, object>();

                    if (AboveTheFoldTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.above-the-fold"] =
                            AboveTheFoldTimestamp;

                    // The array is stored by reference, so later writes to the same array show
                    // through the dictionary.
                    if (FinalScreenShotRawData != null)
                        PageMetricsDataStore["common.results.page.final-screen-shot.raw-data"] = FinalScreenShotRawData;

                    if (DocumentCompleteTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.doc-complete"] =
                            DocumentCompleteTimestamp;

                    if (DomContentLoadedTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.dom-content-loaded"] =
                            DomContentLoadedTimestamp;

                    if (DomInteractiveTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.dom-interactive"] =
                            DomInteractiveTimestamp;

                    if (DomTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.dom-time"] = DomTimestamp;

                    if (StartRenderingTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.start-rendering"] =
                            StartRenderingTimestamp;

                    if (TitleTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.title"] = TitleTimestamp;

                    if (NavigationStartTimestamp != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.navigation-start"] =
                            NavigationStartTimestamp;

                    if (FirstPaint != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.first-paint"] = FirstPaint;

                    if (FirstContentfulPaint != Timestamp.Invalid)
                        PageMetricsDataStore["common.results.page.metrics.timestamp.first-contentful-paint"] =
                            FirstContentfulPaint;
                }

                // The cast cannot fail: the store has a private setter and is only ever assigned a
                // Dictionary here.
                return (IReadOnlyDictionary<string, object>)PageMetricsDataStore;
            }
        }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// Subclasses can read or alter the cached entries once PageMetrics has been read, but only
        /// this class can replace the dictionary itself.
        /// </summary>
        protected IDictionary<string, object> PageMetricsDataStore { get; private set; }

        #endregion
    }
}
