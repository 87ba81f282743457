// Replaces JsonFlatFileDataStore.DataStore / IDataStore (NuGet JsonFlatFileDataStore, not served):
// only the single-item members the services call. The JSON file is one object of key/value pairs,
// loaded in the constructor (malformed JSON throws JsonReaderException) and written after each change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFlatFileDataStore
{
    public interface IDataStore : IDisposable
    {
        T GetItem<T>(string key);
        bool InsertItem<T>(string key, T item);
        bool ReplaceItem<T>(string key, T item, bool upsert = false);
        bool DeleteItem(string key);
    }

    public class DataStore : IDataStore
    {
        private readonly string _path;
        private readonly JObject _data;
        private readonly object _lock = new object();

        /// <summary>
        /// This stub accepts reloadBeforeGetCollection and keyProperty but ignores them, and it
        /// reads the file only here. The library uses them for its collections.
        /// </summary>
        public DataStore(string path, bool reloadBeforeGetCollection = false, string keyProperty = null)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
            _data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public T GetItem<T>(string key)
        {
            lock (_lock)
            {
                if (!_data.TryGetValue(key, out var token))
                    throw new KeyNotFoundException($"Item with key {key} not found");
                return token.ToObject<T>();
            }
        }

        public bool InsertItem<T>(string key, T item)
        {
            lock (_lock)
            {
                if (_data.ContainsKey(key))
                    return false;
                _data[key] = JToken.FromObject(item);
                Commit();
                return true;
            }
        }

        public bool ReplaceItem<T>(string key, T item, bool upsert = false)
        {
            lock (_lock)
            {
                if (!upsert && !_data.ContainsKey(key))
                    return false;
                _data[key] = JToken.FromObject(item);
                Commit();
                return true;
            }
        }

        public bool DeleteItem(string key)
        {
            lock (_lock)
            {
                var removed = _data.Remove(key);
                if (removed)
                    Commit();
                return removed;
            }
        }

        public void Dispose()
        {
            lock (_lock)
                Commit();
        }

        private void Commit()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(_path, _data.ToString(Formatting.Indented));
        }
    }
}
