/*
 * Packs the SSL handshake text and certificate chain found in a capture dictionary into a
 * versioned JSON string for one mapped member, returning null when the dictionary is null or holds
 * neither value.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class SslCaptureDataResolver : IMemberValueResolver<object, object, IReadOnlyDictionary<string, object>, string>
    {
        
        public string Resolve(object source, object destination, IReadOnlyDictionary<string, object> sourceMember, string destMember,
            ResolutionContext context)
        {
            var captureData = sourceMember;
            if (captureData == null)
                return null;

            string result = null;

            var sslInfo = new SslInfo();
            if (captureData.TryGetValue("results.ssl-handshake-data", out string handshakeData))
            {
                sslInfo.HandshakeData = handshakeData;
            }
            if (captureData.TryGetValue("results.ssl-certificate-chain", out IReadOnlyList<string> certificateChain))
            {
                sslInfo.CertificateChain = certificateChain;
            }

            // The chain defaults to an empty list in SslInfo, so Count can be read even when no
            // chain entry exists; with blank handshake data and an empty chain, the result stays
            // null instead of an empty JSON object.
            if (!string.IsNullOrWhiteSpace(sslInfo.HandshakeData) || sslInfo.CertificateChain.Count > 0)
            {
                // serialize this
                result = JsonConvert.SerializeObject(sslInfo);
            }
            return result;
        }


        /// <summary>
        /// The shape of the JSON output: Newtonsoft writes all three public properties, including
        /// the get-only Version.
        /// </summary>
        private class SslInfo
        {
            public string HandshakeData { get; set; }
            public int Version { get; } = 1; // don't increment this; instead create a new class (for version:1 opqState backward compat.)
            public IReadOnlyList<string> CertificateChain { get; set; } = new List<string>();

        }
        
    }


}
