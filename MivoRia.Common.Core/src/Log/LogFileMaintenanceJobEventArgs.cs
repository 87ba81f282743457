/*
 * Passes a file name to event handlers as read-only event data.
 */
using System;

namespace MivoRia.Common.Core.Log
{
    public class LogFileMaintenanceJobEventArgs : EventArgs
    {
        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        /// <summary>
        /// Only code in this assembly can create these; the name is stored as given, even null.
        /// </summary>
        internal LogFileMaintenanceJobEventArgs(string fileName)
        {
            _fileName = fileName;
        }

    }
}
