/*
 * Declares a one-way mapping that builds a synthetic node test from an integer-keyed dictionary.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    internal interface ISyntheticNodeTestMapper
    {
        ISyntheticNodeTest MapData(IReadOnlyDictionary<int, object> sourceData);
    }
}
