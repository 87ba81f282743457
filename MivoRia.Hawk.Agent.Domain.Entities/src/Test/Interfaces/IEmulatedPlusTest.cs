/*
 * Combines the emulated, web, base and authentication-method test contracts and adds a user agent
 * and a recorded mini HAR log, in a read-only form mapped onto ISyntheticNodeTest and a mutable
 * form with setters.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IEmulatedPlusTest : IEmulatedTest, IWebTest, IBaseTest,
        IAuthenticationMethodTypeIdFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.EmulatedPlusUserAgentString
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "EmulatedPlusUserAgentString")]
        string UserAgentString { get; }

        /// <summary>
        /// ISyntheticNodeTest.EmulatedPlusUserAgentType
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "EmulatedPlusUserAgentType")]
        AvailableUserAgentType UserAgentType { get; }

        /// <summary>
        /// ISyntheticNodeTest.MiniHarLogObject
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MiniHarLogObject")]
        ITestHar MiniHar { get; }
    }

    public interface IEmulatedPlusTestMutable : IEmulatedTestMutable, IWebTestMutable, IBaseTestMutable,
        IAuthenticationMethodTypeIdFeatureMutable
    {
        /// <summary>
        /// Member names drop the EmulatedPlus prefix and the LogObject suffix used on
        /// ISyntheticNodeTest, so mapping goes by the attribute names on the read-only interface,
        /// not by matching names.
        /// </summary>
        string UserAgentString { get; set; }
        AvailableUserAgentType UserAgentType { get; set; }
        /// <summary>
        /// The setter takes the read-only ITestHar, so a mutable HAR object is assigned through
        /// that view.
        /// </summary>
        ITestHar MiniHar { get; set; }
    }
}
