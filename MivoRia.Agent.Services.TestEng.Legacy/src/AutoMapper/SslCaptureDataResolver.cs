/*
 * Packs the SSL handshake data and certificate chain from a result dictionary into one JSON string
 * for AutoMapper. If neither value has content, the result is null.
 */
using AutoMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class SslCaptureDataResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, string>
    {
        /// <summary>
        /// The JSON payload. Version is read-only but public, so Json.NET still writes it as 1 in
        /// every payload.
        /// </summary>
        private class SslInfo
        {
            public string HandshakeData { get; set; }
            public int Version { get; } = 1;
            /// <summary>
            /// Starts as an empty list, so the Count check in Resolve works when the chain key is
            /// missing.
            /// </summary>
            public IReadOnlyList<string> CertificateChain { get; set; } = new List<string>();
        }

        public string Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember,
            string destMember, ResolutionContext context)
        {
            if (sourceMember == null)
                return null;

            string sslData = null;
            SslInfo sslInfo = new SslInfo();
            // The lookup asks for the value as a string.
            if (sourceMember.TryGetValue("results.ssl-handshake-data", out string sslHandshakeData))
            {
                sslInfo.HandshakeData = sslHandshakeData;
            }
            if (sourceMember.TryGetValue("results.ssl-certificate-chain", out IReadOnlyList<string> certChain))
            {
                sslInfo.CertificateChain = certChain;
            }
            // Whitespace-only handshake data counts as absent. An empty chain together with such
            // data gives null, not a JSON object.
            if (!string.IsNullOrWhiteSpace(sslInfo.HandshakeData) || sslInfo.CertificateChain.Count > 0)
            {
                sslData = JsonConvert.SerializeObject(sslInfo);
            }

            return sslData;
        }
    }
}
