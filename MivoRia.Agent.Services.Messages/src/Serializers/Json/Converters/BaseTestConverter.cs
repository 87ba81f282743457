/*
 * Reads a test definition from JSON and picks its concrete kind from the scheme of the first URL
 * under Test.Urls. The scheme is looked up in a fixed table of test interfaces, and that interface
 * is resolved from the Autofac scope given to the constructor. The resolved instance is then
 * filled from the same JSON, and a scheme missing from the table raises NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Autofac;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class BaseTestConverter : CustomCreationConverter<IBaseTest>
    {
        #region Public Constructor(s)

        /// <summary>
        /// Every read resolves its test object from this scope, so each interface in the table
        /// below must be registered there.
        /// </summary>
        public BaseTestConverter(ILifetimeScope scope) => _globalScope = scope;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// ReadJson below is overridden and does not call Create, so reading never reaches this; a
        /// direct call throws.
        /// </summary>
        public override IBaseTest Create(Type objectType) => throw new NotImplementedException($"{nameof(Create)} intentionally not implemented and should not be called by {nameof(BaseTestConverter)}");

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            IBaseTest? ret = null;

            // Loads the whole object into memory so the URL can be inspected first and the same
            // JSON read a second time by Populate.
            var jobj = JObject.Load(reader);
            #nullable disable
            // Requires a Test object holding a Urls array with at least one entry; only the first
            // URL decides the test kind, even when several are listed.
            var url = jobj["Test"]["Urls"][0].ToString();

            #nullable enable
            var scheme = new Uri(url).Scheme;

            if (TestMonitorTypes.TryGetValue(scheme, out var type) && type != null)
            {
                // Autofac supplies whatever implementation is registered for the interface, so the
                // container registrations choose the concrete class, not this converter.
                ret = (IBaseTest)_globalScope.Resolve(type);
                // A fresh reader over the loaded JObject is needed because JObject.Load has
                // already consumed the original reader; Populate copies the JSON members onto the
                // resolved instance.
                serializer.Populate(jobj.CreateReader(), ret);
            }
            else { throw new NotSupportedException($"{scheme} is not a supported test type."); }

            return ret;
        }

        #endregion

        #region Private Fields

        private ILifetimeScope _globalScope;

        /// <summary>
        /// Maps URL schemes to test interfaces, and several schemes can share one interface, such
        /// as the http and https variants of a browser test. A new test kind needs its scheme added
        /// here in exactly this lower-case spelling.
        /// </summary>
        private static readonly Dictionary<string, Type> TestMonitorTypes = new()
        {
            { "cp-dns-direct", typeof(IDnsTest) },
            { "cp-dns-direct-tcp", typeof(IDnsTest) },
            { "cp-dns-exp", typeof(IDnsTest) },
            { "cp-dns-exp-tcp", typeof(IDnsTest) },
            { "cp-dns-trace", typeof(IDnsTest) },
            { "cp-dns-trace-tcp", typeof(IDnsTest) },
            { "cp-ff-http", typeof(IWebBrowserTest) },
            { "cp-ff-https", typeof(IWebBrowserTest) },
            { "cp-ftp", typeof(IFtpTest) },
            { "cp-ftps", typeof(IFtpTest) },
            { "cp-ie-http", typeof(IWebBrowserTest) },
            { "cp-ie-https", typeof(IWebBrowserTest) },
            { "cp-imap", typeof(IImapTest) },
            { "cp-imaps", typeof(IImapTest) },
            { "cp-mobile-http", typeof(IWebBrowserTest) },
            { "cp-mobile-https", typeof(IWebBrowserTest) },
            { "cp-mqtt", typeof(IMqttTest) },
            { "cp-mqtts", typeof(IMqttTest) },
            { "cp-mqtt-tcp", typeof(IMqttTest) },
            { "cp-mqtt-tls", typeof(IMqttTest) },
            { "cp-mqtt-ws", typeof(IMqttTest) },
            { "cp-mqtt-wss", typeof(IMqttTest) },
            { "cp-ntp", typeof(INtpTest) },
            { "cp-ping", typeof(IPingTest) },
            { "cp-ping-tcp", typeof(IPingTest) },
            { "cp-ping-udp", typeof(IPingTest) },
            { "cp-playwright-http", typeof(IWebBrowserTest) },
            { "cp-playwright-https", typeof(IWebBrowserTest) },
            { "cp-puppeteer-http", typeof(IWebBrowserTest) },
            { "cp-puppeteer-https", typeof(IWebBrowserTest) },
            { "cp-safari-http", typeof(IWebBrowserTest) },
            { "cp-safari-https", typeof(IWebBrowserTest) },
            { "cp-safari-ios-http", typeof(IWebBrowserTest) },
            { "cp-safari-ios-https", typeof(IWebBrowserTest) },
            { "cp-shell", typeof(ISshTest) },
            { "cp-sftp", typeof(IFtpTest) },
            { "cp-smtp", typeof(ISmtpTest) },
            { "cp-smtps", typeof(ISmtpTest) },
            { "cp-sne-playback", typeof(IEmulatedPlusTest) },
            { "cp-sne-http", typeof(IEmulatedTest) },
            { "cp-sne-https", typeof(IEmulatedTest) },
            { "cp-sno-http", typeof(ISingleObjectTest) },
            { "cp-sno-https", typeof(ISingleObjectTest) },
            { "cp-ssh", typeof(ISshTest) },
            { "cp-ssl", typeof(ISslTest) },
            { "cp-stream-http", typeof(IWebBrowserTest) },
            { "cp-stream-https", typeof(IWebBrowserTest) },
            { "cp-transport-tcp", typeof(IPortTest) },
            { "cp-transport-tcps", typeof(IPortTest) },
            { "cp-traceroute", typeof(ITraceRouteTest) },
            { "cp-traceroute-tcp", typeof(ITraceRouteTest) },
            { "cp-traceroute-udp", typeof(ITraceRouteTest) },
            { "cp-traceroute-sack", typeof(ITraceRouteTest) },
            { "cp-traceroute-quic", typeof(ITraceRouteTest) },
            { "cp-transport-udp", typeof(IPortTest) },
            { "cp-wifi", typeof(IWifiTest) },
            { "cp-ws", typeof(IWebSocketTest) },
            { "cp-wss", typeof(IWebSocketTest) }
        };

        #endregion
    }
}
