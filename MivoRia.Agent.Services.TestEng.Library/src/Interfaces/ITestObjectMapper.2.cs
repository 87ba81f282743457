using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using System.Collections.Generic;
using System;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Provides simple mapper functionality.
    /// </summary>
    internal interface ITestObjectMapper
    {
        /// <summary>
        /// Gives BaseTest Specific Monitor MonitorSettings back.
        /// </summary>
        /// <param name="baseTest"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        IBaseTestMutable MapMonitorSpecificSettings(IBaseTest baseTest, ITestEnvelope value);

        /// <summary>
        /// Populates TestManagement from TestEnvelope. Depending on the multiTest, will populate other information.
        /// </summary>
        /// <param name="testManagement"></param>
        /// <param name="value"></param>
        /// <param name="multiTest"></param>
        /// <returns></returns>
        ITestManagementMutable MapTestManagement(ITestManagement testManagement, ITestEnvelope value, IMultiTestType multiTest = null);

        /// <summary>
        /// Populates TestSettings from TestEnvelope.
        /// </summary>
        /// <param name="testSettings"></param>
        /// <param name="value"></param>
        /// <param name="uriList"></param>
        /// <returns></returns>
        ITestSettingsMutable MapTestSettings(ITestSettings testSettings, ITestEnvelope value, IList<Uri> uriList);

        /// <summary>
        /// Populates WebHookPublishSettings from TestEnvelope.
        /// </summary>
        /// <param name="webHookPublishSettings"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        IWebHookPublishSettingsMutable MapWebHookPublishSettings(IWebHookPublishSettings webHookPublishSettings, ITestEnvelope value);
    }
}
