/*
 * Checks each DbBulk request against allowlists loaded from embedded JSON resources before it is
 * used: the table name, the operation and columns allowed for that table, fixed-modify values, and
 * an optional single-comparison WHERE clause. Validate is the entry point. It reads both lists
 * through lazy getters that build them once under separate locks and cache them in static fields.
 * On success Validate rewrites the request's fixed-modify values and WHERE clause into normalized
 * forms, so it changes the object it checks. The class also registers itself as a monitor query
 * that renders both lists as HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Globalization;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    internal class DbBulkSqlAllowList : IMonitorQuery
    {
        #region Constants and Fields

        private const string ResourceName = "MivoRia.Common.Data.DbBulkAllowedTables.json";
        private const string FixedModifyStatementResourceName = "MivoRia.Common.Data.DbBulkAllowedFixedModifyStatements.json";
        /// <summary>
        /// Building this instance during static initialization runs the private constructor, which
        /// registers it with the monitor query singleton. The field itself is not read anywhere
        /// else in this class.
        /// </summary>
        private static DbBulkSqlAllowList _instance = new DbBulkSqlAllowList();
        /// <summary>
        /// Table allowlist keyed case-insensitively by table name. Null means it is not loaded yet
        /// or was cleared by SetWhitelistForUnitTest; GetTableWhiteList then loads it on demand.
        /// </summary>
        private static Dictionary<string, AllowedTable> _tableWhitelist = null;
        /// <summary>
        /// Maps each allowed fixed-modify statement to its spelling in the resource. A lookup is
        /// case-insensitive and returns the stored spelling, so input differing only in case comes
        /// back in the resource's spelling.
        /// </summary>
        private static Dictionary<string, string> _fixedModifyStatementWhitelist = null;
        private static object _lockFixedModifyStatementWhitelist = new object();
        /// <summary>
        /// When non-empty, this JSON replaces the embedded table resource. LoadTables reads it, and
        /// LoadTables runs only under _lockTableWhitelist.
        /// </summary>
        private static string _jsonWhitelistOverride;
        private static object _lockTableWhitelist = new object();
        private static readonly Regex BindVariableRegex = new Regex(@"^@[\w_]+$", RegexOptions.Compiled);

        #endregion

        #region Properties

        /// <summary>
        /// When true, Validate leaves ExtraWhereClause unchecked and unchanged.
        /// </summary>
        public static bool DisableSqlWhereClauseVerificationForUnitTest { get; set; }

        public string MonitorDescription { get => "Displays the whitelists used for DbBulk involving tables and fixed-modify-statements."; }

        public string MonitorName { get => "db-bulk-sql-allow-list"; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, from the static _instance initializer, so the monitor query is registered as
        /// soon as the type is initialized.
        /// </summary>
        private DbBulkSqlAllowList() => Core.Monitor.MonitorQuerySingleton.Instance.Add(this);

        #endregion

        #region Methods

        /// <summary>
        /// Builds a two-row key/value HTML table: the first row lists the fixed-modify statements
        /// and the second lists each table with its sorted operations and columns joined by
        /// &lt;br/&gt;. The parameters and responseContext arguments are not read.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var htmlWriter = new HtmlWriter();
            MonitorFormat monitorFormat = MonitorFormat.Html;
            htmlWriter.Append(Core.Monitor.MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));

            // These getters load the lists on first use, so opening this page can raise the same
            // load exceptions that Validate can.
            var whitelistStatements = GetFixedModifyStatementWhiteList();
            var whitelistTables = GetTableWhiteList();
            int statements = whitelistStatements.Count;
            int tables = whitelistTables.Count;

            htmlWriter.Table().TableKeyValueHeader();

            htmlWriter.Tr()
                .Td($"Fixed-Modify-Statement<br/>Whitelist ({statements:n0})")
                .Td();

            // An empty list gets a space in its cell instead of a nested table.
            if (0 < statements)
            {
                htmlWriter.Table()
                    .Tr()
                    .Th("Statement")
                    .TrEnd();

                // Statements appear in dictionary enumeration order; unlike operations and columns
                // below, they are not sorted.
                foreach (string statement in whitelistStatements.Keys)
                {
                    htmlWriter.Tr()
                        .Td(statement)
                        .TrEnd();
                }

                htmlWriter.TableEnd();
            }
            else
            {
                htmlWriter.Space();
            }

            htmlWriter.TdEnd().TrEnd();

            // Individual trs for Whitelist (table name) and Opeerations and Columns
            htmlWriter.Tr()
                .Td($"Table<br/>Whitelist ({tables:n0})")
                .Td();

            if (0 < tables)
            {
                htmlWriter.Table()
                    .Tr()
                    .Th("Table")
                    .Th("Opeerations")
                    .Th("Columns")
                    .TrEnd();

                foreach (var pair in whitelistTables)
                {
                    AllowedTable table = pair.Value;
                    // Copying into lists lets the display sort without touching the HashSets that
                    // Validate reads.
                    List<string> tableOperations = table.Operations.ToList();
                    List<string> tableColumns = table.Columns.ToList();

                    tableOperations.Sort();
                    tableColumns.Sort();

                    htmlWriter.Tr()
                        .Td(pair.Key)
                        .Td(string.Join("<br/>", tableOperations))
                        .Td(string.Join("<br/>", tableColumns))
                        .TrEnd();
                }

                htmlWriter.TableEnd();
            }
            else
            {
                htmlWriter.Space();
            }

            htmlWriter.TdEnd().TrEnd();

            htmlWriter.TableEnd();

            htmlWriter.BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }

        /// <summary>
        /// Clears the cached table list and stores the JSON, so the next GetTableWhiteList call
        /// rebuilds the list from it. A null or empty value returns to the embedded resource. The
        /// fixed-modify-statement cache is not reset.
        /// </summary>
        public static void SetWhitelistForUnitTest(string json)
        {
            lock (_lockTableWhitelist)
            {
                _tableWhitelist = null;
                _jsonWhitelistOverride = json;
            }
        }

        /// <summary>
        /// Runs its checks in order: table, operation, each field, then the WHERE clause. The first
        /// failure throws DbBulkException and stops the rest. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        public static void Validate(DbBulk dbBulk)
        {
            if (dbBulk is null)
            {
                throw new ArgumentNullException(nameof(dbBulk));
            }

            Dictionary<string, AllowedTable> tableWhitelist = GetTableWhiteList();

            // Validate: Table name
            if (!tableWhitelist.TryGetValue(dbBulk.Table ?? string.Empty, out AllowedTable table))
            {
                throw new DbBulkException($"DbBulk SQL table '{dbBulk.Table}' is not in the allowlist.");
            }

            // Validate: Operation (INSERT/UPDATE/DELETE)
            string operation = dbBulk.Operation.ToString().ToLowerInvariant();
            if (!table.Operations.Contains(operation))
            {
                throw new DbBulkException($"DbBulk SQL operation '{operation}' is not allowed for table '{dbBulk.Table}'.");
            }

            // Validate: Columns (aka "fields")
            foreach (var field in dbBulk.Fields)
            {
                // Columns never hold blank names, so a null field or a field with a null name
                // always fails.
                if (field is null || !table.Columns.Contains(field.Name ?? string.Empty))
                {
                    throw new DbBulkException($"DbBulk SQL column '{(field is null ? "(null)" : field.Name)}' is not allowed for table '{dbBulk.Table}'.");
                }

                // The statement list is fetched only for fields that carry a fixed-modify
                // statement.
                if (field.HasFixedModifyStatement)
                {
                    Dictionary<string, string> fixedModifyStatementWhitelist = GetFixedModifyStatementWhiteList();
                    // The returned value replaces the original: numbers are normalized and
                    // allowlist matches take their stored spelling.
                    field.FixedModifyStatement = ValidateFixedModifyStatement(field.FixedModifyStatement, fixedModifyStatementWhitelist);
                }
            }

            // Validate: WHERE clause
            if (!DisableSqlWhereClauseVerificationForUnitTest && dbBulk.ExtraWhereClause is object)
            {
                dbBulk.ExtraWhereClause = ValidateExtraWhereClause(dbBulk, table, dbBulk.Table);
            }
        }

        private static string ValidateExtraWhereClause(DbBulk dbBulk, AllowedTable allowedTable, string table)
        {
            if (!TryParseExtraWhereClause(dbBulk.ExtraWhereClause, out string leftHandSide, out bool isEquals, out string rightHandSide))
            {
                throw new DbBulkException($"DbBulk extra where clause must contain exactly one equals or not-equals comparison for table '{table}'.");
            }

            if (!(allowedTable.Columns.Contains(leftHandSide) || BindVariableRegex.IsMatch(leftHandSide))
                || !(allowedTable.Columns.Contains(rightHandSide) || BindVariableRegex.IsMatch(rightHandSide)))
            {
                throw new DbBulkException($"DbBulk extra where clause cannot contain literal values for table '{table}'. Use parameters.");
            }

            return $"{leftHandSide} {(isEquals ? "=" : "!=")} {rightHandSide}";
        }

        /// <summary>
        /// Scans for the one '=' that lies outside single-quoted text and splits the clause around
        /// it. It returns false for an empty clause, for no '=' at all (so "a &lt;&gt; b" fails),
        /// for a second '=', and for "==", "&lt;=" or "&gt;=".
        /// </summary>
        private static bool TryParseExtraWhereClause(string clause, out string leftHandSide, out bool isEquals, out string rightHandSide)
        {
            leftHandSide = null;
            rightHandSide = null;
            isEquals = true;

            if (clause.Length.Equals(0))
            {
                return false;
            }

            int comparisonIndex = -1;
            bool quoted = false;
            char? previousChar = null;
            char? nextChar = clause[0];

            for (int index = 0; index < clause.Length; index++)
            {
                char current = nextChar.Value;
                // The previous and next characters around each position let the '=' check
                // recognize compound operators.
                previousChar = 0 < index ? clause[index - 1] : null;
                nextChar = index + 1 < clause.Length ? clause[index + 1] : null;

                if (current == '\'')
                {
                    if (quoted && nextChar == '\'')
                    {
                        index++;
                        continue;
                    }

                    quoted = !quoted;
                    continue;
                }

                if (!quoted && current == '=')
                {
                    // SQL Server comparison operators include =, !=, <>, <=, and >=.
                    // Only = and != are accepted; other compound operators are rejected.
                    if (nextChar == '=' || previousChar == '=' || previousChar == '<' || previousChar == '>')
                    {
                        return false;
                    }

                    // A second comparison rejects the whole clause, so "a=@x and b=@y" fails.
                    if (comparisonIndex != -1)
                    {
                        return false;
                    }

                    comparisonIndex = index;

                    // For "x!=@y" the '=' is at index 2, so the left side is Substring(0, 1) = "x"
                    // without the '!', and isEquals becomes false.
                    if (previousChar == '!')
                    {
                        isEquals = false;
                        leftHandSide = clause.Substring(0, index - 1).Trim();
                    }
                    else
                    {
                        leftHandSide = clause.Substring(0, index).Trim();
                    }
                }
            }

            if (comparisonIndex == -1)
            {
                return false;
            }

            // The right side is everything after the '='. "a =" yields "", and "a = @b OR 1=1"
            // never gets here because of its second '='. "a = @b OR c" yields "@b OR c", which the
            // bind-variable pattern rejects.
            rightHandSide = clause.Substring(comparisonIndex + 1).Trim();

            return true;
        }

        /// <summary>
        /// Tries three accepted forms in order. First, a signed integer within long range comes
        /// back in invariant form: "+007" gives "7". Second, a quoted date or date-time is returned
        /// unchanged. Third, a case-insensitive match in the allowlist returns its stored spelling.
        /// Anything else throws. Whitespace is not allowed in the number, so " 5" is not an
        /// integer, and a value too large for long also falls through to the later checks.
        /// </summary>
        private static string ValidateFixedModifyStatement(string value, Dictionary<string, string> allowedStatements)
        {
            // First, accept integer numeric literals.
            if (long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long numberValue))
            {
                return numberValue.ToString(CultureInfo.InvariantCulture);
            }

            // Then, accept properly formatted SQL Server date and timestamp.
            if (value.Length >= 12 && value[0] == '\'' && value[value.Length - 1] == '\'')
            {
                string dateValue = value.Substring(1, value.Length - 2);
                if (DateTime.TryParseExact(dateValue, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
                    || DateTime.TryParseExact(dateValue, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    // The value keeps its surrounding quotes. A value with the right shape but an
                    // impossible calendar date fails TryParseExact and falls through to the
                    // allowlist.
                    return value;
                }
            }

            // Otherwise, fall back on the predefined fixed-modify-statement whitelist.
            if (allowedStatements.TryGetValue(value ?? string.Empty, out string statement))
            {
                return statement;
            }

            throw new DbBulkException("DbBulk fixed modify statement must be a signed base-10 integer or an allowed SQL expression.");
        }

        /// <summary>
        /// Reads a JSON string array from the embedded resource. It throws
        /// InvalidOperationException if the resource is missing or the array is empty, or if any
        /// entry is blank or a case-insensitive duplicate. Each entry maps to itself.
        /// </summary>
        private static Dictionary<string, string> LoadFixedModifyStatements()
        {
            Assembly assembly = typeof(DbBulkSqlAllowList).Assembly;
            using Stream stream = assembly.GetManifestResourceStream(FixedModifyStatementResourceName);

            if (stream is null)
            {
                throw new InvalidOperationException($"Embedded DbBulk fixed modify statement allowlist resource was not found: {FixedModifyStatementResourceName}");
            }

            // A JSON null and an empty array both count as zero entries.
            string[] statements = JsonSerializer.Deserialize<string[]>(stream);
            if ((statements?.Length ?? 0) == 0)
            {
                throw new InvalidOperationException("Embedded DbBulk fixed modify statement allowlist is empty.");
            }

            var whitelist = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string statement in statements)
            {
                if (string.IsNullOrWhiteSpace(statement) || whitelist.ContainsKey(statement))
                {
                    throw new InvalidOperationException("Embedded DbBulk fixed modify statement allowlist contains an invalid or duplicate entry.");
                }

                whitelist.Add(statement, statement);
            }

            return whitelist;
        }

        /// <summary>
        /// Reads an array of table/operations/columns objects from the override JSON when one is
        /// set, otherwise from the embedded resource. Blank operations and columns are dropped.
        /// Each table must keep at least one operation and one column, and each table name must be
        /// non-blank and unique without regard to case; otherwise it throws
        /// InvalidOperationException.
        /// </summary>
        private static Dictionary<string, AllowedTable> LoadTables()
        {
            Assembly assembly = typeof(DbBulkSqlAllowList).Assembly;

            // An empty override string is treated the same as no override.
            byte[] jsonWhitelistOverride = !string.IsNullOrEmpty(_jsonWhitelistOverride)
                ? Encoding.UTF8.GetBytes(_jsonWhitelistOverride)
                : null;

            using Stream stream = jsonWhitelistOverride is not null
                ? new MemoryStream(jsonWhitelistOverride)
                : assembly.GetManifestResourceStream(ResourceName);

            // Only the resource path can yield null here; the override path always produces a
            // MemoryStream.
            if (stream is null)
            {
                throw new InvalidOperationException($"Embedded DbBulk SQL allowlist resource was not found: {ResourceName}");
            }

            AllowedTableDefinition[] definitions = JsonSerializer.Deserialize<AllowedTableDefinition[]>(stream);
            if ((definitions?.Length ?? 0) == 0)
            {
                throw new InvalidOperationException("Embedded DbBulk SQL allowlist is empty.");
            }

            var whitelist = new Dictionary<string, AllowedTable>(StringComparer.OrdinalIgnoreCase);
            foreach (AllowedTableDefinition definition in definitions)
            {
                if (definition is null || string.IsNullOrWhiteSpace(definition.Table))
                {
                    throw new InvalidOperationException("Embedded DbBulk SQL allowlist contains an invalid entry.");
                }

                var table = new AllowedTable();
                foreach (string operation in definition.Operations)
                {
                    if (!string.IsNullOrWhiteSpace(operation))
                    {
                        // Stored lowercased to match the lowercased operation that Validate looks
                        // up.
                        table.Operations.Add(operation.ToLowerInvariant());
                    }
                }

                foreach (string column in definition.Columns)
                {
                    if (!string.IsNullOrWhiteSpace(column))
                    {
                        table.Columns.Add(column);
                    }
                }

                if (table.Operations.Count == 0)
                {
                    throw new InvalidOperationException($"Embedded DbBulk SQL allowlist contains no operations for: {definition.Table}");
                }

                if (table.Columns.Count == 0)
                {
                    throw new InvalidOperationException($"Embedded DbBulk SQL allowlist contains no columns for: {definition.Table}");
                }

                // The check ignores case, so "Orders" and "orders" count as duplicates.
                if (whitelist.ContainsKey(definition.Table))
                {
                    throw new InvalidOperationException($"Embedded DbBulk SQL allowlist contains a duplicate table entry for: {definition.Table}");
                }

                whitelist.Add(definition.Table, table);
            }

            return whitelist;
        }

        /// <summary>
        /// Reads the cached reference under the lock, and if it is null, checks again under the
        /// lock with ??= so that concurrent callers that both saw null load only once. If loading
        /// throws, the cache stays null and the next call retries. Callers share the returned
        /// dictionary.
        /// </summary>
        private static Dictionary<string, AllowedTable> GetTableWhiteList()
        {
            Dictionary<string, AllowedTable> whitelist;

            lock (_lockTableWhitelist)
            {
                whitelist = _tableWhitelist;
            }

            if (whitelist is null)
            {
                lock (_lockTableWhitelist)
                {
                    _tableWhitelist ??= LoadTables();
                    whitelist = _tableWhitelist;
                }
            }

            return whitelist;
        }

        /// <summary>
        /// Uses the same lazy, locked loading as GetTableWhiteList, but with its own lock and cache
        /// field.
        /// </summary>
        private static Dictionary<string, string> GetFixedModifyStatementWhiteList()
        {
            Dictionary<string, string> whitelist;

            lock (_lockFixedModifyStatementWhitelist)
            {
                whitelist = _fixedModifyStatementWhitelist;
            }

            if (whitelist is null)
            {
                lock (_lockFixedModifyStatementWhitelist)
                {
                    _fixedModifyStatementWhitelist ??= LoadFixedModifyStatements();
                    whitelist = _fixedModifyStatementWhitelist;
                }
            }

            return whitelist;
        }

        /// <summary>
        /// The JSON shape of one table entry, using the property names "table", "operations" and
        /// "columns".
        /// </summary>
        private sealed class AllowedTableDefinition
        {
            [JsonPropertyName("table")]
            public string Table { get; set; }

            [JsonPropertyName("operations")]
            public string[] Operations { get; set; }

            [JsonPropertyName("columns")]
            public string[] Columns { get; set; }
        }

        /// <summary>
        /// Runtime form of a table entry. Both sets ignore case, so a request column "ID" matches
        /// an allowed "Id".
        /// </summary>
        private sealed class AllowedTable
        {
            public readonly HashSet<string> Operations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public readonly HashSet<string> Columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion
    }
}
