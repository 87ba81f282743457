/*
 * Defines the web test contract shared by derived web tests such as the browser test. It adds
 * bandwidth throttle settings, certificate data as an X509Certificate2Collection, and the request
 * post data text format to IBaseTest. A mutable counterpart exposes the same members with setters.
 */
using System.Security.Cryptography.X509Certificates;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof (ISyntheticNodeTest))]
    public interface IWebTest : IBaseTest, IAuthenticationMethodTypeIdFeature
    {
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.BandwidthThrottleSettings))]
        IBandwidthThrottleSettings BandwidthThrottleSettings { get; }
        
        /// <summary>
        /// CertificateData is the only property in this file whose mapping sets
        /// ManualImplementation to true.
        /// </summary>
        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.CertificateData), ManualImplementation = true)]
        X509Certificate2Collection CertificateData { get; }

        [SourceEntityMapping(typeof (ISyntheticNodeTest), PropertyName = nameof(ISyntheticNodeTest.RequestPostDataFormatType))]
        AvailableTextFormatType RequestPostDataFormatType { get; }
    }

    public interface IWebTestMutable : IBaseTestMutable, IAuthenticationMethodTypeIdFeatureMutable
    {
        IBandwidthThrottleSettings BandwidthThrottleSettings { get; set; }
        X509Certificate2Collection CertificateData { get; set; }
        AvailableTextFormatType RequestPostDataFormatType { get; set; }
    }
}
