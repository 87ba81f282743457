/*
 * Holds the option set handed to a monitor plug-in for one synthetic test, keyed by the string
 * names the monitor reads. The base constructor fills in the options shared by every test type
 * from the SyntheticNodeTest. Subclasses add their own keys afterwards, either by writing to the
 * protected dictionary or through Set. The monitor sees all of them through Capabilities.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Hawk.Synthetic.Library
{
    public abstract class TestMonitorCapabilities : ITestMonitorCapabilities    
    {
        /// <summary>
        /// Capabilities exposes this same dictionary as a read-only view, so keys written after
        /// construction are visible to any holder of that view.
        /// </summary>
        protected Dictionary<string, object> _capabilities = new Dictionary<string, object>();

        /// <summary>
        /// Gets a reference to the capabilities dictionary
        /// </summary>
        public IReadOnlyDictionary<string, object> Capabilities => _capabilities;

        /// <summary>
        /// Base Constructor
        /// </summary>
        /// <param name="test">The test</param>
        protected TestMonitorCapabilities(SyntheticNodeTest test)
        {
            // Grab the test
            _capabilities["common.test.test-id"] = test.IsManualTest ? new TestId(0, 0, test.TestId) : new TestId(test.TestId, test.InstantaneousId, 0);
                        
            // Monitor Flags
            _capabilities["common.test.legacy.monitor-type-id"] = test.MonitorTypeBitFlags;

            // Test flags
            _capabilities["common.test.flag.debug-on-error"] = test.HasTestFlag(AvailableTestFlag.DebugOnError);
            _capabilities["common.test.flag.verify-on-error"] = test.HasTestFlag(AvailableTestFlag.VerifyOnError);

            // Authentication
            _capabilities["common.test.auth-password"] = new TestPassword(test.AuthenticationPasswordInternal);
            _capabilities["common.test.auth-username"] = new TestUserName(test.AuthenticationUserName);

            // Pass data body
            _capabilities["common.test.send-data-bytes"] = !string.IsNullOrEmpty(test.RequestPostData) ? Encoding.UTF8.GetBytes(test.RequestPostData) : null;

            // Common Data
            _capabilities["common.test.max-bytes-request"] = WinHttp.MaxBytesPerUrlStatic;
            _capabilities["common.test.max-downloads-bytes"] = test.MaxDownloadBytes;

            //Max Time allowed for the test
            _capabilities["common.test.max-step-time"] = new Seconds(SyntheticNodeUtility.GetMaxTestTimeSec(test));
            //Set revocation setting
            _capabilities["common.test.network-check-cert-revocation"] = !test.DoDisableCertificateRevocationCheck;
            _capabilities["common.test.flag.ignore-ssl-errors"] = test.DoIgnoreSslErrors;

            // Client Certificates
            if ((test.CertificateCollection?.Count ?? 0) > 0)
            {
                // When the collection is null or empty the key is left out entirely, rather than
                // being set to null.
                _capabilities["common.test.auth-certificates"] = test.CertificateCollection;
            }
        }

        /// <summary>
        /// Overwrites any existing entry, including one set by the base constructor.
        /// </summary>
        protected void Set(string id, object obj) => _capabilities[id] = obj;
    }
}
