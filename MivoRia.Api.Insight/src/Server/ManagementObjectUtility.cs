/*
 * Reads WMI data in one of two ways. With no process id it copies the requested properties from
 * Win32_OperatingSystem. With an id it finds the matching Win32_Process and calls its GetOwner
 * method to get the owning user name. The searcher and the id it was built for are kept in fields,
 * so a later call with the same id reuses that searcher under the caller's lock. GetValues is the
 * public entry point and returns the dictionary that GetValuesInner fills.
 */
using System;
using System.Collections.Generic;
using System.Management;


namespace MivoRia.Api.Insight.Server
{
    public class ManagementObjectUtility
    {
        /// <summary>
        /// Serves both as the WMI method name that is invoked and as the dictionary key under which
        /// the owner is returned.
        /// </summary>
        public static string GetOwner = "GetOwner";


        private string _lastQuery;

        private object _searcher;

        private void GetValuesInner(string[] keys, string pid, object lockObj, ref Dictionary<string, object> dict)
        {
            dict = new Dictionary<string, object>();
            var whereValue = string.Empty;
            var classValue = pid != null ? "Win32_Process" : "Win32_OperatingSystem";
            if (pid != null)
            {
                // Backslashes are doubled before quotes are escaped, so the backslashes added for
                // quotes are not doubled again; pid "12" yields " WHERE ProcessID = '12'".
                whereValue = string.Format(" WHERE ProcessID = '{0}'", pid.Replace("\\", "\\\\").Replace("'", "\\'"));
            }

            var queryText = string.Format("SELECT * FROM {0}{1}", classValue, whereValue);
            // A null lock is replaced by a fresh object, which satisfies the lock statement but
            // excludes no other caller.
            lockObj = lockObj ?? new object();

#pragma warning disable CA1416 // Validate platform compatibility
            var scope = new ManagementScope();
            var query = new ObjectQuery(queryText);

            lock (lockObj)
            {
                // The cached searcher is reused only when the id matches the previous call; two OS
                // queries in a row (both null) share one searcher.
                var searcher = _searcher != null && pid == _lastQuery ? (ManagementObjectSearcher)_searcher : new ManagementObjectSearcher(scope, query);

                _searcher = searcher;
                _lastQuery = pid;

                if (pid == null)
                {
                    // Every key is read from every returned object, so if the query returned
                    // several objects the last one's values would remain.
                    foreach (var process in searcher.Get())
                    {
                        foreach (var key in keys)
                            dict[key] = process[key];
                    }
                }
                else
                {
                    var args = new object[2];
                    string owner = null;
                    // Only the first matching process is used; when none matches, owner stays null
                    // and the key is still written with null.
                    foreach (ManagementObject process in searcher.Get())
                    {
                        process.InvokeMethod(GetOwner, args);
                        // GetOwner writes the user name into its first out parameter, which
                        // InvokeMethod places in args[0].
                        owner = (string)args[0];
                        break;
                    }

                    dict[GetOwner] = owner;
                }
            }
#pragma warning restore CA1416 // Validate platform compatibility
        }

        public Dictionary<string, object> GetValues(string[] keys, string pid, object lockObj)
        {
            Dictionary<string, object> dict = null;
            GetValuesInner(keys, pid, lockObj, ref dict);
            return dict;
        }
    }
}
