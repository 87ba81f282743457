/*
 * A StreamWriter that carries a settable format version byte, starting at 1, for the text-writing
 * code to consult. The byte is only stored here and is never written to the stream by this class.
 */
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    public class VersionedStreamWriter : StreamWriter
    {
        #region Private Members

        private byte _version = 1;

        #endregion Private Members

        #region Constructors

        public VersionedStreamWriter(Stream output)
            : base(output)
        { }

        public VersionedStreamWriter(Stream output, Encoding encoding)
            : base(output, encoding)
        { }

        #endregion Constructors

        #region Properties

        public byte Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion Properties
    }
}
