using System.Collections;
using System.Collections.Concurrent;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

/// <summary>
/// A thread-safe set (the workflow coordinator's active workflow ids), kept as the keys of a
/// ConcurrentDictionary.
/// </summary>
internal class ConcurrentHashSet<T> : IEnumerable<T>
{
    private readonly ConcurrentDictionary<T, byte> _items = new();

    public bool Add(T item) => _items.TryAdd(item, 0);

    public bool Remove(T item) => _items.TryRemove(item, out _);

    public bool Contains(T item) => _items.ContainsKey(item);

    public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
