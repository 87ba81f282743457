/*
 * Declares a class whose only member is an empty public constructor.
 */
using System.Collections.Generic;

using DictionaryType = System.Collections.Generic.IReadOnlyDictionary<string, object>;

namespace MivoRia.Agent.Monitor.Sdk.Tools
{
public class SimpleDictionarySerializer
{

public SimpleDictionarySerializer()
{
}

}

}
