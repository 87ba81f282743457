/*
 * Serializable exception for database utility errors, with the standard empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace MivoRia.Common.Core.Database
{
    [Serializable]
    public class DatabaseUtilityException : Exception
    {
        public DatabaseUtilityException()
            :base()
        {
        }

        public DatabaseUtilityException(string msg) 
            :base(msg)
        {
        }

        public DatabaseUtilityException(string msg, Exception innerEx) 
            :base(msg, innerEx) 
        {
        }
    }

}
