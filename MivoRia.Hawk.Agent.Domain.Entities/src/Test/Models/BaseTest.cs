/*
 * Supplies the settings that each concrete test model below inherits: the test settings, the web
 * hook publish settings and the test management object, each held as an interface-typed
 * auto-property. The explicit IBaseTestMutable members forward to these same properties.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// Because the class is abstract, instances come only from subclasses. All three references
    /// start as null.
    /// </summary>
    internal abstract class BaseTest : IBaseTest, IBaseTestMutable
    {
        #region Explicit Interface Properties

        ITestSettings IBaseTestMutable.Test
        {
            get { return Test; }
            set { Test = value; }
        }

        IWebHookPublishSettings IBaseTestMutable.WebHookPublishSettings
        {
            get { return WebHookPublishSettings; }
            set { WebHookPublishSettings = value; }
        }

        ITestManagement IBaseTestMutable.TestManagement
        {
            get { return TestManagement; }
            set { TestManagement = value; }
        }

        #endregion Explicit Interface Properties

        /// <summary>
        /// size=0x4
        /// type=ITestSettings|TestSettings
        /// offset=0x0
        /// </summary>
        #region Public Properties
        public ITestSettings Test { get; set; }

        /// <summary>
        /// size=0x4
        /// type=IWebHookPublishSettings|WebHookPublishSettings
        /// offset=0x0
        /// </summary>
        public IWebHookPublishSettings WebHookPublishSettings { get; set; }

        /// <summary>
        /// It stays null until assigned, and nothing here creates a default instance.
        /// </summary>
        public ITestManagement TestManagement { get; set; }

        #endregion Public Properties
    }
}
