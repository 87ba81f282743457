/*
 * Defines a single-object web test with authentication and an HTTP verb, as a read-only interface
 * mapped onto ISyntheticNodeTest and a mutable twin.
 */
using System.Net.Http;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface ISingleObjectTest : IWebTest, IBaseTest, IAuthenticationMethodTypeIdFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.HttpMethodTypeId
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "HttpMethodTypeId", ManualImplementation = true)]
        HttpMethod HttpVerb { get; }
    }
    
    public interface ISingleObjectTestMutable : IWebTestMutable, IBaseTestMutable, IAuthenticationMethodTypeIdFeatureMutable
    {
        /// <summary>
        /// The verb is a System.Net.Http.HttpMethod while its source is an id property, and that
        /// mapping is flagged ManualImplementation.
        /// </summary>
        HttpMethod HttpVerb { get; set; }
    }
}
