/*
 * Abstract base holding a test's settings, webhook publish settings and test management as
 * interface references, which stay null until set. The explicit IBaseTestMutable members forward
 * to the same public properties.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal abstract class BaseTest :
       IBaseTest
      , IBaseTestMutable
    {
        public ITestSettings Test { get; set; }
        public IWebHookPublishSettings WebHookPublishSettings { get; set; }
        public ITestManagement TestManagement { get; set; }

        #region IBaseTest Explicit Implementation
        /// <summary>
        /// Shares storage with the public Test property.
        /// </summary>
        ITestSettings IBaseTestMutable.Test { get => this.Test; set => this.Test = value; }
        IWebHookPublishSettings IBaseTestMutable.WebHookPublishSettings { get => this.WebHookPublishSettings; set => this.WebHookPublishSettings = value; }
        ITestManagement IBaseTestMutable.TestManagement { get => this.TestManagement; set => this.TestManagement = value; }
        #endregion IBaseTest Explicit Implementation
    }
}
