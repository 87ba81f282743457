/*
 * Caches MD5 checksums of files keyed by full path, and recomputes a hash only when the file's
 * last write time has changed. One shared instance is created by Init, and Instance stays null
 * until Init has run. GetChecksum adds entries on demand, and DoWork, run as a Job, removes
 * entries for files that no longer exist. All access to the dictionary is guarded by one lock, so
 * hashing and pruning never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;

namespace MivoRia.Common.Core.Install {
    public class ChecksumCache : Job {
        private static          ChecksumCache _instance;
        public static           ChecksumCache Instance { get { return _instance; } }

        public static ChecksumCache Init() {
            // Double calls are harmless: the lock ensures that only one instance is ever created,
            // and later calls return it.
            lock (_lockObject) { if (null == _instance) _instance = new ChecksumCache(); return _instance; }
        }

        /// <summary>
        /// Returns null when the file cannot be opened or read, after logging the exception.
        /// </summary>
        private static byte[] GetMd5Checksum(string filename) {
            try {
                using (MD5 md5 = MD5.Create()) {
                    using (FileStream stream = File.OpenRead(filename)) {
                        return md5.ComputeHash(stream);
                    }
                }
            }
            catch (Exception e) {
                LoggerSingleton.Log?.Exception(e);
                return null;
            }
        }

        private IDictionary<string, FileChecksum>   _dictionary       = new Dictionary<string, FileChecksum>();
        private object              _lock             = new object();

        private ChecksumCache() {}

        public override bool DoWork() {
            List<string>        removeKeys = new List<string>();
            lock (_lock) {
                FileInfo            fileInfo;
                // Each FileInfo is refreshed, so the existence check reflects the current disk
                // state and not the cached state.
                foreach (KeyValuePair<string, FileChecksum> keyValuePair in _dictionary) {
                    fileInfo = keyValuePair.Value.FileInfo;
                    fileInfo.Refresh();
                    if (!fileInfo.Exists) removeKeys.Add(keyValuePair.Key);
                }
                // Keys are removed in a second pass, because removing entries from a Dictionary
                // while enumerating it throws InvalidOperationException.
                foreach (string removeFile in removeKeys) {
                    _dictionary.Remove(removeFile);
                }
            }
            return true;
        }

        public byte[] GetChecksum(FileInfo fileInfo) {
            FileChecksum        fileChecksum;
            string              fullName = fileInfo.FullName;
            // The hash is computed while the lock is held, so concurrent callers wait, even when
            // they ask for different files.
            lock (_lock) {
                if (!_dictionary.TryGetValue(fullName, out fileChecksum)) {
                    fileChecksum = new FileChecksum(fileInfo);
                    _dictionary.Add(fullName, fileChecksum);
                }
                return fileChecksum.GetChecksum();
            }
        }

        private class FileChecksum {
            private        byte[]       _checksum;
            private        DateTime     _lastWriteUtc;
            private        FileInfo     _fileInfo;

            public FileInfo FileInfo  { get { return _fileInfo; }}

            public FileChecksum(FileInfo fileInfo) {
                _fileInfo        = fileInfo;
                // Starting from DateTime.MinValue forces the first GetChecksum call to compute the
                // hash, because any real write time differs from it.
                _lastWriteUtc    = DateTime.MinValue;
            }

            public byte[] GetChecksum() {
                _fileInfo.Refresh();
                // A file that has vanished returns null, and the entry stays until DoWork removes
                // it.
                if (_fileInfo.Exists == false) return null;
                // If the write time has not changed since the last hash, the stored bytes are
                // returned without reading the file again.
                if (_fileInfo.LastWriteTimeUtc != _lastWriteUtc) {
                    _checksum       = GetMd5Checksum(_fileInfo.FullName);
                    _lastWriteUtc   = _fileInfo.LastWriteTimeUtc;
                }
                return _checksum;
            }
        }

        /// <summary>
        /// The lock that Init uses to serialize creation of the instance.
        /// </summary>
        private static object           _lockObject      = new object();
    }   // end of ChecksumCache class
}   // end of namespace MivoRia.Common.Core.Install
