/*
 * Declares the read-only and mutable views of a browser-based web test, adding film-strip capture
 * frequency, monitor version, viewport size and a request-wait override to the web test contract.
 * The read-only interface ties each property to an ISyntheticNodeTest member through
 * SourceEntityMapping attributes. The mutable interface repeats the same properties with setters
 * and carries no mapping attributes.
 */
using System;
using System.Drawing;
using MivoRia.Agent.Domain.Container.Interfaces;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Abstractions;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof (ISyntheticNodeTest))]
    public interface IWebBrowserTest : IWebTest, IAuthenticationMethodTypeIdFeature
    {
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CaptureSnapshotFilmStripFreq))]
        [CpUnit]
        Milliseconds FilmStripSnapshotCaptureFrequency { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.MonitorVersion))]
        String MonitorVersion { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.MonitorVersionType))]
        AvailableApplicationVersionType? MonitorVersionType { get; set; }

        /// <summary>
        /// One Size value is built from two source members: PropertyName names Height and
        /// RelatedProperty1 names Width.
        /// </summary>
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.Height), RelatedProperty1 = nameof(ISyntheticNodeTest.Width))]
        Size ViewportSize { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.WaitForNoRequestOverride))]
        [CpUnit]
        Milliseconds WaitForNoRequestOverride { get; }
    }

    /// <summary>
    /// Mirrors IWebBrowserTest property for property with setters, building on IWebTestMutable just
    /// as the read-only side builds on IWebTest.
    /// </summary>
    public interface IWebBrowserTestMutable : IWebTestMutable, IAuthenticationMethodTypeIdFeatureMutable
    {
        [CpUnit]
        Milliseconds FilmStripSnapshotCaptureFrequency { get; set; }
        String MonitorVersion { get; set; }
        AvailableApplicationVersionType? MonitorVersionType { get; set; }
        Size ViewportSize { get; set; }
        [CpUnit]
        Milliseconds WaitForNoRequestOverride { get; set; }
    }
}
