/*
 * Adds browser settings to IWebTest, read from ISyntheticNodeTest: filmstrip snapshot frequency,
 * monitor version and version type, viewport size, a wait override and a mobile user agent. Both
 * time values are tagged as milliseconds.
 */
#region Using Directives

using System.Drawing;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

#endregion

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping(typeof(ISyntheticNodeTest))]
public interface IWebBrowserTest : IWebTest, IAuthenticationMethodTypeIdFeature
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "CaptureSnapshotFilmStripFreq")]
    [CpUnit(Unit = TimeUnits.Milliseconds)]
    Milliseconds FilmStripSnapshotCaptureFrequency { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MonitorVersion")]
    string? MonitorVersion { get; }


    /// <summary>
    /// Unlike every other member here this one has a setter, so code holding only this read-only
    /// view can still change it.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MonitorVersionType", ManualImplementation = true)]
    AvailableApplicationVersionType? MonitorVersionType { get; set; }

    /// <summary>
    /// Built from Width and Height on the source into one System.Drawing.Size.
    /// </summary>
    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "Width", RelatedProperty1 = "Height")]
    Size ViewportSize { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "WaitForNoRequestOverride")]
    [CpUnit(Unit = TimeUnits.Milliseconds)]
    Milliseconds WaitForNoRequestOverride { get; }

    [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "EmulatedPlusUserAgentString")]
    string MobileUserAgent { get; }
}
