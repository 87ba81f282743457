/*
 * Settable counterpart of IWebBrowserTest on IWebTestMutable, with the same seven members; only
 * the two millisecond fields keep their unit tags.
 */
#region Using Directives

using System.Drawing;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Time;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

public interface IWebBrowserTestMutable : IWebTestMutable, IAuthenticationMethodTypeIdFeatureMutable
{
	[CpUnit(Unit = TimeUnits.Milliseconds)]
	Milliseconds FilmStripSnapshotCaptureFrequency { get; set; }
    string? MonitorVersion { get; set; }
	AvailableApplicationVersionType? MonitorVersionType { get; set; }
	/// <summary>
	/// Size is a struct, so assigning a new Size replaces width and height together.
	/// </summary>
	Size ViewportSize { get; set; }

	[CpUnit(Unit = TimeUnits.Milliseconds)]
	Milliseconds WaitForNoRequestOverride { get; set; }
    string MobileUserAgent { get; set; }
}
