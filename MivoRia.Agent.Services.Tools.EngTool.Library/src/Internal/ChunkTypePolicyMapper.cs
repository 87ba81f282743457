/*
 * Turns parsed command-line chunks into entries that pair a policy type and its properties with
 * the chunk's arguments. The EngTool option, context and command chunks are looked up by their
 * chunk type's name, while command options are looked up by the command name from the Command
 * chunk. CommandLinePolicySource passes each entry to the argument processor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class ChunkTypePolicyMapper : IChunkTypePolicyMapper
    {
        private IPolicyDiscoverer PolicyDiscoverer { get; }

        public ChunkTypePolicyMapper(IPolicyDiscoverer policyDiscoverer)
        {
            PolicyDiscoverer = policyDiscoverer;
        }

        /// <param name="parsedArgs"></param>
        /// <returns>KeyValuePair => Handler : underlying <see cref="Type"/> that implements that command<br/>
        /// and value: is the arguments</returns>
        public IReadOnlyDictionary<KeyValuePair<Type, IEnumerable<PropertyInfo>>, IReadOnlyList<string>>
            GetChuckTypePolicy(IReadOnlyDictionary<ChunkType, IReadOnlyList<string>> parsedArgs)
        {
            if (parsedArgs == null)
                throw new ArgumentNullException(nameof(parsedArgs));

            if (parsedArgs.Count == 0)
                throw new ArgumentException("Must not be an empty collection", nameof(parsedArgs));

            // This stays empty until the Command chunk is seen. The parser adds Command before
            // CommandOptions, so options are looked up by the real command name.
            var command = string.Empty;

            var dictResult =
                new Dictionary<KeyValuePair<Type, IEnumerable<PropertyInfo>>, IReadOnlyList<string>>();

            KeyValuePair<Type, IEnumerable<PropertyInfo>> keyValuePair;
            foreach (var kvp in parsedArgs)
            {
                switch (kvp.Key)
                {
                    case ChunkType.EngToolOptions:
                    case ChunkType.Context:
                    case ChunkType.Command:
                        // The enum name is the lookup key, so the Context chunk looks up a policy
                        // named "Context".
                        keyValuePair = PolicyDiscoverer.GetPolicyType(kvp.Key.ToString());
                        dictResult.Add(keyValuePair, kvp.Value);
                        if (kvp.Key == ChunkType.Command)
                        {
                            // The parser records exactly one argument in the Command chunk, so
                            // element zero is the command name.
                            command = kvp.Value[0];
                        }
                        break;
                    case ChunkType.CommandOptions:
                        // Command options are matched to the policy named after the command, for
                        // example "Run" when the Command chunk holds "Run".
                        keyValuePair = PolicyDiscoverer.GetPolicyType(command);
                        dictResult.Add(keyValuePair, kvp.Value);
                        break;
                    default:
                        // None never appears as a key, since the parser replaces it before
                        // recording any argument.
                        throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE! {kvp.Key} chunk type is not supported yet!");
                }
            }

            return dictResult;
        }
    }
}
