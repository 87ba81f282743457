/*
 * Send options with defaults: count 1, and an empty message name, body and input file. The setters
 * are protected, so values can only be changed from within the class hierarchy.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    class SendPolicy : Policy, ISendPolicy
    {
        private static class Default
        {
            public const int Count = 1;
            public const string MessageName = "";
            public const string MessageBody = "";
            /// <summary>
            /// An empty InFile makes Send skip the file branch and use MessageName and MessageBody.
            /// </summary>
            public const string InFile = "";
        }

        public int Count { get; protected set; } = Default.Count;
        public string MessageName { get; protected set; } = Default.MessageName;
        public string MessageBody { get; protected set; } = Default.MessageBody;

        public string InFile { get; protected set; } = Default.InFile;

        public SendPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
