/*
 * Maps parts of a test onto mutable counterparts, using data taken from a test envelope. The parts
 * are monitor-specific settings, test management, test settings and webhook publish settings.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {

    internal interface ITestObjectMapper {

        IBaseTestMutable MapMonitorSpecificSettings(IBaseTest baseTest, ITestEnvelope value);

        /// <summary>
        /// multiTest defaults to null, so callers that have no multi-test object can leave it out.
        /// </summary>
        ITestManagementMutable MapTestManagement(ITestManagement testManagement, ITestEnvelope value, IMultiTestType multiTest = null);

        /// <summary>
        /// uriList is passed together with the envelope for the settings mapping.
        /// </summary>
        ITestSettingsMutable MapTestSettings(ITestSettings testSettings, ITestEnvelope value, IList<Uri> uriList);

        IWebHookPublishSettingsMutable MapWebHookPublishSettings(IWebHookPublishSettings webHookPublishSettings, ITestEnvelope value);
    }
}
