using System;
using System.Runtime.Serialization;

/** \brief The MivoRia namespace. */
namespace MivoRia.Common.Data
{
    /** \brief The MivoRia.Common.Data namespace. */

    /** \brief Exception for data field problems. */
    [Serializable]
    public class DataFieldException : Exception
    {
        /** \brief Default constructor. */
        public DataFieldException()
        {
        }

        /** \brief Convenience constructor.
            \param msg The error message. */
        public DataFieldException(string msg)
            : base(msg)
        {
        }

        /** \brief Convenience constructor.
            \param msg The error message.
            \param innerEx The inner exception. */
        public DataFieldException(string msg, Exception innerEx)
            : base(msg, innerEx)
        {
        }

        /** \brief Deserializes a DataFieldException. */
        protected DataFieldException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
