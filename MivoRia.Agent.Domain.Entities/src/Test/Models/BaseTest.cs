/*
 * Abstract root for test definitions, holding test settings, web hook publish settings and test
 * management. IBaseTestMutable members forward to the public properties, so writes through that
 * interface update the same values.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal abstract class BaseTest : IBaseTest, IBaseTestMutable
{
    /// <summary>
    /// None of the three properties has an initializer, so each is null until assigned.
    /// </summary>
    public ITestSettings Test { get; set; }
    public IWebHookPublishSettings WebHookPublishSettings { get; set; }
    public ITestManagement TestManagement { get; set; }

    ITestSettings IBaseTestMutable.Test 
    { 
        get => this.Test; 
        set => this.Test = value;
    }

    IWebHookPublishSettings IBaseTestMutable.WebHookPublishSettings
    {
        get => this.WebHookPublishSettings; 
        set => this.WebHookPublishSettings = value;
    }

    ITestManagement IBaseTestMutable.TestManagement 
    { 
        get => this.TestManagement; 
        set => this.TestManagement = value;
    }
}
