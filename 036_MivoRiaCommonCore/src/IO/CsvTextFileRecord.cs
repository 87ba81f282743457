/*
 * Holds the fields of one CSV line as an ordered string list. Write sends them one by one to a
 * TextFile and flags the last. The two Read overloads refill the list, either until the reader
 * reports end of line or for a fixed count.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO {
    public class CsvTextFileRecord : ITextReaderWriter {
        private List<string> _listData = new List<string>();

        public int Count => _listData.Count;

        public IList<string> ListData => _listData;

        /// <summary>
        /// Only the final field is passed true for its last-field flag. An empty record writes
        /// nothing.
        /// </summary>
        public void Write(TextFile writer) {
            for (int cntData = _listData.Count, cntField = 0; cntField < cntData; cntField++) {
                writer.WriteNextField(_listData[cntField], cntField == cntData - 1);
            }
        }

        /// <summary>
        /// The loop adds the field that ends the line before stopping, so even an empty line yields
        /// one field.
        /// </summary>
        public void Read(TextFile reader) {
            Clear();
            var isEol = false;
            while (!isEol) {
                _listData.Add(reader.ReadNextField(out isEol));
            }
        }

        /// <summary>
        /// Always reads exactly maxFields fields, passing the index and total to the reader. A
        /// maxFields of 0 or less leaves the record empty.
        /// </summary>
        public void Read(TextFile reader, int maxFields) {
            Clear();
            for (int cnt = 0; cnt < maxFields; cnt++) {
                _listData.Add(reader.ReadNextField(cnt, maxFields));
            }
        }

        /// <summary>
        /// Rejects null so that every stored field is a string Write can pass on.
        /// </summary>
        public void Add(string data) {
            if(data == null) throw new ArgumentNullException("data");
            _listData.Add(data);
        }

        public void Clear() {
            _listData.Clear();
        }
    }
}
