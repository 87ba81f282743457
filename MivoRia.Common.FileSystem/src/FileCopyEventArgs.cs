using System;
using System.ComponentModel;


namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Derives from CancelEventArgs, so a handler can set Cancel to stop the copy of this file.
    /// </summary>
    public class FileCopyEventArgs : CancelEventArgs
    {
        public String FilePathLocal { get; set; }
        public String FilePathRemote { get; set; }


        internal FileCopyEventArgs()
        {
        }

        internal FileCopyEventArgs(String filePathLocal, String filePathRemote)
        {
            SetMembers(filePathLocal, filePathRemote);
        }

        /// <summary>
        /// Public so one instance can be refilled for each file instead of allocating a new one.
        /// </summary>
        public void SetMembers(String filePathLocal, String filePathRemote)
        {
            FilePathLocal = filePathLocal;
            FilePathRemote = filePathRemote;
        }
    }
}
