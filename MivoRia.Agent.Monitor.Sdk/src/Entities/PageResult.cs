using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a page result. 
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Domain.Entities.IPageResult" />
	/// <idtype />
	public class PageResult: IPageResult
	{
		/// <summary>
		/// The metrics store.
		/// </summary>
		protected IDictionary<string, object> PageMetricsDataStore { get; private set; }

		/// <summary>
		/// Gets or sets the time instant in which the Above-the-fold rendering is complete.
		/// </summary>
		public Timestamp AboveTheFoldTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the final screen shot of the page (media/image)
		/// </summary>
		public byte[] FinalScreenShotRawData { get; set; }
		
		/// <summary>
		/// Gets or sets the timestamp within the job which the document did (page) load time is completed.
		/// In web browsers, the "load" event is fired when the whole page has loaded, including all dependent resources such as stylesheets and images.
		/// </summary>
		public Timestamp DocumentCompleteTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the DOM content loaded timestamp.
		/// the DOMContentLoaded event is fired when the initial HTML document has been completely loaded and parsed, without waiting for stylesheets,
		/// images, and subframes to finish loading (the load event can be used to detect a fully-loaded page). 
		/// </summary>
		public Timestamp DomContentLoadedTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the DOM interactive timestamp.
		/// Timestamp within the job which the page rendering is interactive.
		/// In web browsers, the "readystatechange" event is fired signaling a change of state for the DOM interactive.
		/// </summary>
		public Timestamp DomInteractiveTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the timestamp within the job which the page (DOM) is complete.
		/// In web browsers, the "readystatechange" event is fired signaling a change of state for the DOM complete.
		/// </summary>
		public Timestamp DomTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the navigation start timestamp.
		/// </summary>
		public Timestamp NavigationStartTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the to mark the first time instant of the job when rendering occurs.
		/// In web browsers, this is equivalent to the "msFirstPaint" or "firstPaint".
		/// </summary>
		public Timestamp StartRenderingTimestamp { get; set; }
		
		/// <summary>
		/// Gets or sets the title timestamp.
		/// </summary>
		public Timestamp TitleTimestamp { get; set; }
		
		/// <summary>
		/// The first paint.
		/// </summary>
		public Timestamp FirstPaint { get; set; }
		
		/// <summary>
		/// Gets the first time instant of job when content is streamed (first content paint).
		/// </summary>
		public Timestamp FirstContentfulPaint { get; set; }

		/// <summary>
		/// Gets the page metrics (read-only dictionary suitable for serialization).
		/// </summary>
		/// <returns>The collection of page metrics.</returns>
		public virtual IReadOnlyDictionary<string, object> PageMetrics
		{
			get
			{
				// The store is filled once on first read; timestamps set afterwards are ignored.
				if (PageMetricsDataStore == null)
				{
					PageMetricsDataStore = new Dictionary<string, object>();

					// Any timestamp equal to Timestamp.Invalid is treated as not captured and its
					// key is left out.
					if (AboveTheFoldTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.above-the-fold"] = AboveTheFoldTimestamp;
					}

					// The screenshot array is stored by reference, so changes to its bytes after
					// this read still show through the dictionary.
					if (this.FinalScreenShotRawData != null)
					{
						PageMetricsDataStore["common.results.page.final-screen-shot.raw-data"] = FinalScreenShotRawData;
					}

					if (DocumentCompleteTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.doc-complete"] = DocumentCompleteTimestamp;
					}

					if (DomContentLoadedTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.dom-content-loaded"] = DomContentLoadedTimestamp;
					}

					if (DomInteractiveTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.dom-interactive"] = DomInteractiveTimestamp;
					}

					if (DomTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.dom-time"] = DomTimestamp;
					}
					
					if (StartRenderingTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.start-rendering"] = StartRenderingTimestamp;
					}

					if (TitleTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.title"] = TitleTimestamp;
					}

					if (NavigationStartTimestamp != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.navigation-start"] = NavigationStartTimestamp;
					}

					if (FirstPaint != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.first-paint"] = FirstPaint;
					}

					if (FirstContentfulPaint != Timestamp.Invalid)
					{
						PageMetricsDataStore["common.results.page.metrics.timestamp.first-contentful-paint"] = FirstContentfulPaint;
					}
				}
				// Dictionary implements IReadOnlyDictionary, so this cast always yields the same
				// store instance.
				return PageMetricsDataStore as IReadOnlyDictionary<string, object>;
			}
		}
	}
}
