/*
 * Extends WebTest with settings for a browser run: a film-strip capture interval, a monitor
 * version and its type, a viewport size and a wait override. Each explicit mutable-interface
 * member reads and writes the public auto-property of the same name. Both views therefore always
 * see one shared value.
 */
#region Usings

using System.Drawing;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class WebBrowserTest : WebTest, IWebBrowserTest, IWebBrowserTestMutable
    {
        #region IWebBrowserTestMutable Members

        Milliseconds IWebBrowserTestMutable.FilmStripSnapshotCaptureFrequency
        {
            get => FilmStripSnapshotCaptureFrequency;
            set => FilmStripSnapshotCaptureFrequency = value;
        }

        string IWebBrowserTestMutable.MonitorVersion
        {
            get => MonitorVersion;
            set => MonitorVersion = value;
        }

        AvailableApplicationVersionType? IWebBrowserTestMutable.MonitorVersionType
        {
            get => MonitorVersionType;
            set => MonitorVersionType = value;
        }

        Milliseconds IWebBrowserTestMutable.WaitForNoRequestOverride
        {
            get => WaitForNoRequestOverride;
            set => WaitForNoRequestOverride = value;
        }

        Size IWebBrowserTestMutable.ViewportSize
        {
            get => ViewportSize;
            set => ViewportSize = value;
        }

        public Milliseconds FilmStripSnapshotCaptureFrequency { get; set; }

        public string MonitorVersion { get; set; }

        /// <summary>
        /// Nullable, so it reads null until a type is assigned, while MonitorVersion is a plain
        /// string that may be null independently.
        /// </summary>
        public AvailableApplicationVersionType? MonitorVersionType { get; set; }

        /// <summary>
        /// Size is a struct, so an unset viewport reads as 0 by 0 and never as null.
        /// </summary>
        public Size ViewportSize { get; set; }

        public Milliseconds WaitForNoRequestOverride { get; set; }

        #endregion
    }
}
