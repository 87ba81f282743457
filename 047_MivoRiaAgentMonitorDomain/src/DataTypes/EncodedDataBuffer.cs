/*
 * Holds a growable byte sequence together with an encoding web name that labels those bytes,
 * defaulting to "utf-8". Bytes enter through the constructors or AddRange and are appended in
 * order. The text constructor always encodes with UTF-8, whatever the label says. Equality and
 * hashing combine the label with the full byte sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MivoRia.Agent.Monitor.Domain.DataTypes
{
    public class EncodedDataBuffer
    {
        public const string DefaultEncoding = "utf-8";
        readonly List<byte> _data = new List<byte> ();

        /// <summary>
        /// Returns the internal list itself, so edits made through it change equality and the hash
        /// code.
        /// </summary>
        public IList<byte> Data { get { return _data; } }

        public bool HasData { get { return _data.Count > 0; } }

        public string EncodingWebName { get; set; } = DefaultEncoding;

        public EncodedDataBuffer ()
        {
        }

        public EncodedDataBuffer (IEnumerable<byte> data)
        {
            AddRange ( data );
        }

        public EncodedDataBuffer (string text)
        {
            // A null text makes GetBytes throw ArgumentNullException.
            var data = Encoding.UTF8.GetBytes ( text );
            AddRange ( data );
        }

        public void AddRange (IEnumerable<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException ( nameof ( data ) );
            }
            _data.AddRange ( data );
        }

		public override bool Equals (object obj)
		{
			// Names compare case-sensitively, so "UTF-8" and "utf-8" differ; bytes must match in
			// count and order.
			return ((obj is EncodedDataBuffer) && string.Equals(EncodingWebName, ((EncodedDataBuffer)obj).EncodingWebName, StringComparison.InvariantCulture) && _data.SequenceEqual(((EncodedDataBuffer)obj)._data));
		}

		public override int GetHashCode ()
		{
            int hash = 17;
            foreach (var b in _data)
            {
                // Example: bytes {1, 2} give 17*31+1 = 528, then 528*31+2 = 16370; unchecked lets
                // large buffers wrap instead of throwing.
                hash = unchecked (hash * 31 + b);
            }
            return hash ^ (EncodingWebName == null ? 0 : StringComparer.InvariantCulture.GetHashCode ( EncodingWebName ));
		}

		public override string ToString ()
		{
			return string.Format ("encoding={0}, data-len={1}", EncodingWebName ?? "(null)", _data.Count);
		}
    }
}
