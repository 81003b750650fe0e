// Stand-in of the ERP platform (Helios Green / Noris), not the real one: the data layer.
// The database file is attached to an in-memory SQLite connection as the schema "lcs";
// the module's T-SQL is translated into SQLite before it runs (see Translate).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Noris.Srv
{
    /// <summary>The stand-in's connection to the database file, shared by every call.</summary>
    public static class Db
    {
        static SqliteConnection _conn;
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>The platform's code pages (the module writes and reads Czech text files in windows-1250).</summary>
        static Db() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        /// <summary>Folder with the module's schema and registration scripts.</summary>
        public static string ScriptFolder = Path.Combine(AppContext.BaseDirectory, "db");

        /// <summary>Where the printer, the PDF export and the e-mail dialog put their files: "&lt;database file&gt;.out".</summary>
        public static string OutputFolder { get; private set; }

        /// <summary>Opens (or creates) the database file; a new file gets the scripts of db/.</summary>
        public static void Open(string file)
        {
            bool isNew = !File.Exists(file) || new FileInfo(file).Length == 0;
            Close();
            _conn = new SqliteConnection("Data Source=:memory:");
            _conn.Open();
            _RegisterFunctions(_conn);
            ExecuteRaw("ATTACH DATABASE " + Format.ToSql(Path.GetFullPath(file)) + " AS lcs");
            if (isNew)
                foreach (string script in Directory.GetFiles(ScriptFolder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                    ExecuteRaw(File.ReadAllText(script));
            DbTransaction.Reset();
            Periods.Reset();
            OutputFolder = Directory.CreateDirectory(Path.GetFullPath(file) + ".out").FullName;
            Repository.Load();
        }

        public static void Close()
        {
            _conn?.Dispose();
            _conn = null;
        }

        static SqliteConnection Conn => _conn ?? throw new InvalidOperationException("Databáze není otevřena.");

        /// <summary>Runs SQLite text as it is (scripts of db/).</summary>
        public static void ExecuteRaw(string sql)
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>Runs a T-SQL statement that writes; returns the number of rows it changed.</summary>
        public static int Execute(string sql, IDictionary<string, object> args = null)
        {
            using var cmd = _Command(sql, args);
            return _Run(cmd.ExecuteNonQuery, cmd.CommandText);
        }

        public static long LastInsertId()
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "select last_insert_rowid()";
            return (long)cmd.ExecuteScalar();
        }

        /// <summary>Runs a T-SQL query into a table whose columns are typed by their declared types.</summary>
        public static DataTable Query(string sql, IDictionary<string, object> args = null, DataTable into = null)
        {
            using var cmd = _Command(sql, args);
            using var reader = _Run(cmd.ExecuteReader, cmd.CommandText);
            var table = into ?? new DataTable();
            var declared = new string[reader.FieldCount];
            if (table.Columns.Count == 0)
                foreach (DataRow c in reader.GetSchemaTable().Rows)   // a table's column has its declared type, an expression its values'
                    if (!string.IsNullOrEmpty(c["BaseTableName"] as string)) declared[(int)c["ColumnOrdinal"]] = c["DataTypeName"] as string;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++) values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(values);
            }
            if (table.Columns.Count == 0)
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    if (table.Columns.Contains(name)) name += "_" + i;
                    table.Columns.Add(name, ClrType(declared[i], rows.Select(r => r[i])));
                }
            foreach (var values in rows)
            {
                var row = table.NewRow();
                for (int i = 0; i < values.Length && i < table.Columns.Count; i++)
                    row[i] = ToColumn(values[i], table.Columns[i].DataType);
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }

        /// <summary>Declared columns of a table of the schema lcs: name, .NET type and default value.</summary>
        public static List<(string Name, Type Type, string Default)> Columns(string table)
        {
            var list = new List<(string, Type, string)>();
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = "PRAGMA lcs.table_info(" + Format.ToSql(table) + ")";
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add((r.GetString(1), ClrType(r.GetString(2), Array.Empty<object>()), r.IsDBNull(4) ? null : r.GetString(4).Trim('\'')));
            return list;
        }

        internal static Type ClrType(string declared, IEnumerable<object> values)
        {
            string d = (declared ?? "").ToUpperInvariant();
            if (d.Contains("INT")) return typeof(int);
            if (d.Contains("BLOB")) return typeof(byte[]);
            if (d.Contains("DATE") || d.Contains("TIME")) return typeof(DateTime);
            if (d.Contains("NUM") || d.Contains("DEC") || d.Contains("MONEY") || d.Contains("REAL") || d.Contains("FLOAT")) return typeof(decimal);
            if (d.Length > 0) return typeof(string);
            var seen = values.Where(v => v != null).ToList();
            if (seen.Count == 0) return typeof(decimal);   // a computed column of no row: mostly a number
            if (seen.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue)) return typeof(int);
            if (seen.All(v => v is long || v is double)) return typeof(decimal);
            if (seen.All(v => v is string)) return typeof(string);
            return typeof(object);
        }

        internal static object ToColumn(object value, Type type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (type == typeof(object) || type == typeof(byte[])) return value;
            if (type == typeof(DateTime))
                return value is DateTime ? value : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(string) && value is double dbl) return dbl.ToString(CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>An SQL error is the ERP's error message.</summary>
        static T _Run<T>(Func<T> run, string sql)
        {
            try { return run(); }
            catch (SqliteException ex)
            {
                Message.Show("CHYBA", "Chyba SQL: " + ex.Message + " (" + sql + ")");
                throw new NrsException("Chyba SQL: " + ex.Message);
            }
        }

        static SqliteCommand _Command(string sql, IDictionary<string, object> args)
        {
            var cmd = Conn.CreateCommand();
            cmd.CommandText = Translate(sql);
            if (args != null)
                foreach (var a in args) cmd.Parameters.AddWithValue(a.Key, ToDb(a.Value));
            return cmd;
        }

        internal static object ToDb(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case decimal m: return (double)m;
                case bool b: return b ? 1 : 0;
                default: return v;
            }
        }

        #region T-SQL → SQLite
        static readonly Regex _DatePart = new Regex(@"\b(datepart|dateadd|datediff)\s*\(\s*(day|month|year)\s*,", RegexOptions.IgnoreCase);
        static readonly Regex _UpdateFrom = new Regex(@"^\s*update\s+(\S+)\s+set\s+(.*?)\s+from\s+(\S+)(?:\s+(?!join\b|left\b|inner\b)(\w+))?\s+((?:left\s+(?:outer\s+)?|inner\s+)?join\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex _Top = new Regex(@"\btop\s+\(?(\d+)\)?\s", RegexOptions.IgnoreCase);

        /// <summary>Translates the T-SQL constructs the module uses into SQLite.</summary>
        public static string Translate(string sql)
        {
            sql = _Concat(sql);
            // execute lcs.procedure → its SQL (lcs.procedury of the registration)
            var exec = Regex.Match(sql, @"^\s*exec(?:ute)?\s+lcs\.(\w+)", RegexOptions.IgnoreCase);
            if (exec.Success) sql = (string)Query("select prikaz from lcs.procedury where nazev=" + Format.ToSql(exec.Groups[1].Value)).Rows[0][0];
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<=[\s,(.])do(?=\s*(,|=|<|>|\)|\bfrom\b|\bis\b|$))", "\"do\"", RegexOptions.IgnoreCase);   // the column "do"
            sql = _SelectAliases(sql);
            sql = sql.Replace("lcs.nf_off_diakritika(", "nf_off_diakritika(");
            // lcs.nf_get_prepocet_mj(target unit, source unit, card): target units in one source unit (lcs.prepocet_mj)
            sql = Regex.Replace(sql, @"lcs\.nf_get_prepocet_mj\(([^(),]+),([^(),]+),([^(),]+)\)", m =>
                "(select case when " + m.Groups[1].Value + " = " + m.Groups[2].Value + " then 1 else (select case when jednotka_z = " + m.Groups[2].Value + " then koeficient else 1.0 / koeficient end"
                + " from lcs.prepocet_mj where (jednotka_z = " + m.Groups[2].Value + " and jednotka_na = " + m.Groups[1].Value + " or jednotka_z = " + m.Groups[1].Value + " and jednotka_na = " + m.Groups[2].Value + ")"
                + " and ifnull(karta, " + m.Groups[3].Value + ") = " + m.Groups[3].Value + " order by karta desc limit 1) end)", RegexOptions.IgnoreCase);
            sql = _DatePart.Replace(sql, m => m.Groups[1].Value + "('" + m.Groups[2].Value.ToLowerInvariant() + "',");
            // update t set … from t alias join … where … → update t set … where rowid in (select alias.rowid from t alias join … where …)
            var u = _UpdateFrom.Match(sql);
            if (u.Success && string.Equals(u.Groups[1].Value, u.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
            {
                string alias = u.Groups[4].Success ? u.Groups[4].Value : u.Groups[3].Value;
                sql = "update " + u.Groups[1].Value + " set " + u.Groups[2].Value + " where rowid in (select " + alias + ".rowid from "
                      + u.Groups[3].Value + " " + u.Groups[4].Value + " " + u.Groups[5].Value + ")";
            }
            // select top n … → select … limit n, at the level of parentheses where the top stands
            Match m;
            while ((m = _Top.Match(sql)).Success)
            {
                int depth = 0, end = sql.Length;
                bool inStr = false;
                for (int i = m.Index; i < sql.Length; i++)
                {
                    char c = sql[i];
                    if (c == '\'') inStr = !inStr;
                    if (inStr) continue;
                    if (c == '(') depth++;
                    if (c == ')' && depth-- == 0) { end = i; break; }
                    if (c == ';' && depth == 0) { end = i; break; }
                }
                sql = sql.Substring(0, m.Index) + sql.Substring(m.Index + m.Length, end - m.Index - m.Length)
                      + " limit " + m.Groups[1].Value + " " + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>T-SQL "select alias = expression, …" → "select expression alias, …", in every select of the text.</summary>
        static string _SelectAliases(string sql)
        {
            var selects = Regex.Matches(sql, @"\bselect\b", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Index).Reverse().ToList();
            foreach (int start in selects)
            {
                int from = start + 6, depth = 0, end = -1;
                bool inStr = false;
                var items = new List<(int, int)>();
                int itemStart = from;
                for (int i = from; i < sql.Length && end < 0; i++)
                {
                    char c = sql[i];
                    if (c == '\'') inStr = !inStr;
                    if (inStr) continue;
                    if (c == '(') depth++;
                    else if (c == ')') { if (depth-- == 0) end = i; }
                    else if (depth == 0 && c == ',') { items.Add((itemStart, i)); itemStart = i + 1; }
                    else if (depth == 0 && Regex.IsMatch(sql.Substring(i), @"^\bfrom\b", RegexOptions.IgnoreCase) && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_')) end = i;
                }
                if (end < 0) end = sql.Length;
                items.Add((itemStart, end));
                for (int k = items.Count - 1; k >= 0; k--)
                {
                    var (a, b) = items[k];
                    var m = Regex.Match(sql.Substring(a, b - a), @"^(\s*)(\w+)\s*=(?!=)\s*(.*?)(\s*)$", RegexOptions.Singleline);
                    if (m.Success && !Regex.IsMatch(m.Groups[2].Value, @"^(distinct|top)$", RegexOptions.IgnoreCase))
                        sql = sql.Substring(0, a) + m.Groups[1].Value + m.Groups[3].Value + " " + m.Groups[2].Value + m.Groups[4].Value + sql.Substring(b);
                }
            }
            return sql;
        }

        /// <summary>A '+' next to a string literal joins strings: '||' in SQLite.</summary>
        static string _Concat(string sql)
        {
            var sb = new StringBuilder();
            bool inStr = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') inStr = !inStr;
                if (!inStr && c == '+')
                {
                    int p = i - 1; while (p >= 0 && char.IsWhiteSpace(sql[p])) p--;
                    int n = i + 1; while (n < sql.Length && char.IsWhiteSpace(sql[n])) n++;
                    if ((p >= 0 && sql[p] == '\'') || (n < sql.Length && sql[n] == '\'')) { sb.Append("||"); continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        static void _RegisterFunctions(SqliteConnection c)
        {
            // Returns the time as text in DateFormat, whereas SQL Server's GETDATE returns a
            // datetime value.
            c.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
            c.CreateFunction("len", (string s) => s?.TrimEnd().Length, isDeterministic: true);
            c.CreateFunction("right", (string s, int n) => s == null ? null : s.Length <= n ? s : s.Substring(s.Length - n), isDeterministic: true);
            c.CreateFunction("year", (string d) => _Date(d)?.Year, isDeterministic: true);
            c.CreateFunction("month", (string d) => _Date(d)?.Month, isDeterministic: true);
            c.CreateFunction("day", (string d) => _Date(d)?.Day, isDeterministic: true);
            c.CreateFunction("dateadd", (string unit, int n, string d) => _Date(d) is DateTime x
                ? (unit == "year" ? x.AddYears(n) : unit == "month" ? x.AddMonths(n) : x.AddDays(n)).ToString(DateFormat, CultureInfo.InvariantCulture) : null, isDeterministic: true);
            c.CreateFunction("datediff", (string unit, string a, string b) => _Date(a) is DateTime x && _Date(b) is DateTime y
                ? (unit == "year" ? y.Year - x.Year : unit == "month" ? (y.Year - x.Year) * 12 + y.Month - x.Month : (int)(y.Date - x.Date).TotalDays) : (int?)null, isDeterministic: true);
            c.CreateFunction("datepart", (string unit, string d) => unit switch { "year" => _Date(d)?.Year, "month" => _Date(d)?.Month, _ => _Date(d)?.Day }, isDeterministic: true);
            c.CreateFunction("nf_off_diakritika", (string s) => s == null ? null : new string(s.Normalize(NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()), isDeterministic: true);
            // The number is always formatted with the invariant culture here, whereas T-SQL FORMAT
            // without a culture argument uses the session's language.
            c.CreateFunction("format", (double? v, string f) => v?.ToString(f, CultureInfo.InvariantCulture), isDeterministic: true);   // T-SQL format(number, pattern)
        }
        static DateTime? _Date(string d) => d == null ? null : DateTime.Parse(d, CultureInfo.InvariantCulture);
        #endregion
    }
}
