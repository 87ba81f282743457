/*
 * Base for the platform permission checks. It holds the file-system abstraction and a directory
 * test that subclasses use to decide how to inspect a path.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using System.IO;
using System.IO.Abstractions;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal abstract class FilePermissions : IFilePermissions
    {
        protected readonly IFileSystem _fileSystem;

        public abstract PermissionError CheckFilePermissions(string path);

        public FilePermissions(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// A missing path makes GetAttributes throw rather than return false. ScriptFileInfo turns
        /// those IO exceptions into error codes.
        /// </summary>
        public virtual bool IsDirectory(string path)
        {
            FileAttributes attributes = _fileSystem.File.GetAttributes(path);

            if (attributes.HasFlag(FileAttributes.Directory))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
