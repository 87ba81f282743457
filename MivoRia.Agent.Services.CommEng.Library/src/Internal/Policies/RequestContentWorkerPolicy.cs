/*
 * Settings for the content request worker: a buffer size and the parts of the User-Agent header.
 * Each starts at its value in the nested Default class, and the protected setters let derived
 * policies change them.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    internal class RequestContentWorkerPolicy : Policy, IRequestContentWorkerPolicy
    {
        public Bytes  BufferSize                { get; protected set; } = Default.BufferSize;

        public string PrimaryUserAgentAppName   { get; protected set; } = Default.PrimaryUserAgentAppName;
        public string SecondaryUserAgentAppName { get; protected set; } = Default.SecondaryUserAgentAppName;

        /// <summary>
        /// Only the format string is stored here; no code in this class fills the placeholder.
        /// </summary>
        public string UserAgentHeaderValueFormat   { get; protected set; } = Default.UserAgentHeaderValueFormat;

        public RequestContentWorkerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }

        private static class Default
        {
            /// <summary>
            /// 81920 bytes, that is 80 KiB.
            /// </summary>
            public static readonly Bytes  BufferSize = new Bytes(81920);

            public          const string PrimaryUserAgentAppName   = "Harmony";
            public          const string SecondaryUserAgentAppName = "";

            /// <summary>
            /// The {0} placeholder receives an app name, so with the primary default the header
            /// reads "Mozilla/4.0 (compatible; Mivoria; Harmony)".
            /// </summary>
            public          const string UserAgentHeaderValueFormat = "Mozilla/4.0 (compatible; Mivoria; {0})";
        }
    }
}
