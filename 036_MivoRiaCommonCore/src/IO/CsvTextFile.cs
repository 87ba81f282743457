/*
 * Specializes TextFile so that both the data and the header records are CsvTextFileRecord lists of
 * strings. It adds a field count taken from the header and a helper that quotes one field for CSV
 * output.
 */
namespace MivoRia.Common.Core.IO {
    public class CsvTextFile : TextFile<CsvTextFileRecord, CsvTextFileRecord> {
        public const string ExtensionCsv = ".csv";

        /// <summary>
        /// Gives 0 while no header record is set.
        /// </summary>
        public int CountFields => this.HeaderObject?.Count ?? 0;

        public CsvTextFile() {

        }
        public CsvTextFile(string name) : base(name) {
        }
        public CsvTextFile(string name, bool isCompressed) : base(name, isCompressed) {
        }
        public CsvTextFile(string name, bool isCompressed, CsvTextFileRecord data) : base(name, isCompressed, data) {
        }
        public CsvTextFile(string name, bool isCompressed, CsvTextFileRecord data, CsvTextFileRecord header) : base(name, isCompressed, data, header) {
        }

        /// <summary>
        /// Null or empty gives "". A field with no comma is returned unchanged, even if it has
        /// quotes. A comma with no quotes gets wrapped in quotes, so a,b becomes "a,b". A comma
        /// with quotes doubles each quote and then wraps, so a,"b" becomes "a,""b""".
        /// </summary>
        public static string GetPreparedCsvField(string data) {
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            if (-1 == data.IndexOf(','))
                return data;

            if (-1 == data.IndexOf('\"'))
                return "\"" + data + "\"";

            return "\"" + data.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Reads exactly maxFields fields into the given record, which is cleared first.
        /// </summary>
        public void ReadData(CsvTextFileRecord data, int maxFields) {
            data.Read(this, maxFields);
        }
    }
}
