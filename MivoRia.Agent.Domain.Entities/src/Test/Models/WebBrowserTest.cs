using System.Drawing;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	/// <summary>
	/// Internal so the auto-registration module can map it to its public, non-mutable interfaces;
	/// the explicit mutable members below forward to the same public properties.
	/// </summary>
	internal class WebBrowserTest : WebTest, IWebBrowserTest, IWebBrowserTestMutable
	{
		#region Property: FilmStripSnapshotCaptureFrequency

		/// <summary>
		/// How frequently to take a filmstrip snapshot.
		/// </summary>
		public Milliseconds FilmStripSnapshotCaptureFrequency { get; set; }

		/// <inheritdoc />
		Milliseconds IWebBrowserTestMutable.FilmStripSnapshotCaptureFrequency
		{
			// Explicit implementation, so callers holding the mutable interface and the class both
			// read and write one backing value.
			get => FilmStripSnapshotCaptureFrequency;
			set => FilmStripSnapshotCaptureFrequency = value;
		}

		#endregion

		#region Property: MonitorVersion

		/// <summary>
		/// The normalized <see cref="MonitorVersionType"/> compatible version number to run with the agent.
		/// </summary>
		/// <remarks>
		/// Contains a value like: "Version 0.9".
		/// </remarks>
		public string MonitorVersion { get; set; }

		/// <inheritdoc />
		string IWebBrowserTestMutable.MonitorVersion
		{
			get => MonitorVersion;
			set => MonitorVersion = value;
		}

		#endregion

		#region Property: MonitorVersionType

		/// <summary>
		/// The normalized version number of the monitor that this test will be using.
		/// </summary>
		/// <remarks>
		/// Contains Enum like: <see cref="AvailableApplicationVersionType"/>.
		/// </remarks>
		public AvailableApplicationVersionType? MonitorVersionType { get; set; }

		/// <inheritdoc />
		AvailableApplicationVersionType? IWebBrowserTestMutable.MonitorVersionType
		{
			// Null means no monitor version type has been set.
			get => MonitorVersionType;
			set => MonitorVersionType = value;
		}

		#endregion

		#region Property: ViewportSize

		/// <summary>
		/// The width and height of the browser window.
		/// </summary>
		public Size ViewportSize { get; set; }

		#endregion

		#region Property: WaitForNoRequestOverride

		/// <summary>
		/// Normally we wait for <see cref="MeasurementTimeout"/>. This forces the page to render sooner.
		/// </summary>
		public Milliseconds WaitForNoRequestOverride { get; set; }

		/// <inheritdoc />
		Milliseconds IWebBrowserTestMutable.WaitForNoRequestOverride
		{
			// Forwards to the public property, so a value set through either view is seen through
			// the other.
			get => WaitForNoRequestOverride;
			set => WaitForNoRequestOverride = value;
		}

		#endregion

		#region IWebBrowserTest Members

		/// <summary>
		/// The Mobile test user agent string.
		/// </summary>
		public string MobileUserAgent { get; set; }

		#endregion
		
		/// <inheritdoc />
		Size IWebBrowserTestMutable.ViewportSize
		{
			// Unlike the other properties, the public ViewportSize has no matching mutable region
			// above; this forwarder is its only mutable access.
			get => ViewportSize;
			set => ViewportSize = value;
		}
	}
}
