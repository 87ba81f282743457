/*
 * Reads and writes comma-separated text through a generic TextFile base, with one record type
 * serving as both data row and header. Each record holds its fields as a list of strings and moves
 * them one field at a time through the file's ReadNextField and WriteNextField calls. A static
 * helper quotes single field values for output. Separate helpers build the names of numbered
 * merge-sort chunk files, their positions files and the sort subdirectory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Interfaces.IO;

namespace MivoRia.Common.Core.IO
{
    public class CsvTextFile : TextFile<CsvTextFileRecord, CsvTextFileRecord>
    {
        public const string ExtensionCsv = ".csv";

        /// <summary>
        /// Field count comes from the header record and is 0 when no header is set.
        /// </summary>
        public int CountFields => HeaderObject?.Count ?? 0;

        public CsvTextFile()
        {
        }

        public CsvTextFile(string name)
            : base(name)
        {
        }

        public CsvTextFile(string name, bool isCompressed)
            : base(name, isCompressed)
        {
        }

        public CsvTextFile(string name, bool isCompressed, CsvTextFileRecord data)
            : base(name, isCompressed, data)
        {
        }

        public CsvTextFile(string name, bool isCompressed, CsvTextFileRecord data, CsvTextFileRecord header)
            : base(name, isCompressed, data, header)
        {
        }

        /// <summary>
        /// Quotes only when a comma is present: "a,b" becomes "\"a,b\"", and a,"x" becomes
        /// "\"a,\"\"x\"\"\"". A quote without a comma is returned unchanged.
        /// </summary>
        public static string GetPreparedCsvField(string data)
        {
            if(string.IsNullOrEmpty(data))
                return string.Empty;

            if(-1 == data.IndexOf(','))
                return data;

            if(-1 == data.IndexOf('"'))
                return "\"" + data + "\"";

            return "\"" + data.Replace("\"", "\"\"") + "\"";
        }

        public void ReadData(CsvTextFileRecord data, int maxFields)
        {
            data.Read(this, maxFields);
        }
    }

    public class CsvTextFileRecord : ITextReaderWriter
    {
        private List<string> _listData = new List<string>();
        public int Count => _listData.Count;
        public IList<string> ListData => _listData;

        #region ITextReaderWriter Members

        public void Write(TextFile writer)
        {
            int nItems = _listData.Count;
            // Only the final field is passed true; an empty record writes nothing.
            for(int i = 0; i < nItems; i++)
                writer.WriteNextField(_listData[i], i == nItems - 1);
        }

        public void Read(TextFile reader)
        {
            // Clearing first lets one record be reused without keeping the previous row's fields.
            Clear();
            bool isLastField = false;
            // At least one field is read, and reading stops once the reader reports the last
            // field.
            while(!isLastField)
                _listData.Add(reader.ReadNextField(out isLastField));
        }

        public void Read(TextFile reader, int maxFields)
        {
            Clear();
            // Yields exactly maxFields entries, or none when maxFields is zero or negative.
            for(int i = 0; i < maxFields; i++)
                _listData.Add(reader.ReadNextField(i, maxFields));
        }

        #endregion

        public void Add(string data)
        {
            if(data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            _listData.Add(data);
        }

        public void Clear()
        {
            _listData.Clear();
        }
    }

    public static class MergeFileSort
    {
        private const string PositionsSuffix = ".positions";
        private const string SortDirectory = "sort";

        public static string GetMergeFileName(string namePrefix, int? index)
        {
            // Without an index this returns a wildcard such as "run_??????.dat"; index 7 gives
            // "run_000007.dat".
            if (!index.HasValue)
                return string.Format(CultureInfo.InvariantCulture, "{0}_??????{1}", namePrefix,
                    ".dat");

            return string.Format(CultureInfo.InvariantCulture, "{0}_{1:d6}{2}", namePrefix, index,
                ".dat");
        }

        public static string GetPositionsFile(string file)
        {
            return file + PositionsSuffix;
        }

        public static string GetSortDirectory(string dir)
        {
            // A null directory yields the relative name "sort".
            if(dir == null)
                return SortDirectory;

            return System.IO.Path.Combine(dir, SortDirectory);
        }
    }
}
