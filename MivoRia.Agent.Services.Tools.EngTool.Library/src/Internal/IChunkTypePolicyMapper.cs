/*
 * Maps parsed argument chunks to policies: each key pairs a policy type with its properties, and
 * each value holds that chunk's argument strings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface IChunkTypePolicyMapper
    {
        IReadOnlyDictionary<KeyValuePair<Type, IEnumerable<PropertyInfo>>, IReadOnlyList<string>> GetChuckTypePolicy(IReadOnlyDictionary<ChunkType, IReadOnlyList<string>> parsedArgs);
    }
}
