// Stand-in of the ERP platform (Helios Green / Noris), not the real one: data access types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Noris.Srv
{
    /// <summary>Record numbers: a list of int.</summary>
    public class Int32Array : List<int>
    {
        public Int32Array() { }
        public Int32Array(IEnumerable<int> items) : base(items) { }
        public int Length => Count;
        /// <summary>The numbers for SQL "in (…)": "1,2,3".</summary>
        public override string ToString() => string.Join(",", this);
        public void AddWhenNotExists(int value) { if (!Contains(value)) Add(value); }
        public void RemoveValue(int value) => RemoveAll(v => v == value);
        public void RemoveDuplicity()
        {
            var distinct = this.Distinct().ToList();
            Clear();
            AddRange(distinct);
        }
    }

    public class DateTimeArray : List<DateTime>
    {
        public DateTimeArray() { }
    }

    public class DecimalArray : List<decimal> { }

    public class StringArray : List<string>
    {
        public StringArray() { }
        public StringArray(IEnumerable<string> items) : base(items) { }
        public StringArray(string item) : base(new[] { item }) { }
        public int Length => Count;
        /// <summary>The items as a message lists them: "a, b".</summary>
        public override string ToString() => string.Join(", ", this);
    }

    /// <summary>Values written into SQL text.</summary>
    public static partial class Format
    {
        /// <summary>A number as text by the format "L(length);D(decimals);T(thousands);Z(zero)": up to D decimals.</summary>
        public static string NumberToString(decimal value, string format)
        {
            var d = System.Text.RegularExpressions.Regex.Match(format, @"D(\d+)");
            int decimals = d.Success ? int.Parse(d.Groups[1].Value) : 2;
            return value.ToString("0." + new string('#', decimals), CultureInfo.InvariantCulture);
        }

        public static string ToSql(object value)
        {
            switch (value)
            {
                case null: return "null";
                case DBNull _: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case DateTime d: return "'" + d.ToString(Db.DateFormat, CultureInfo.InvariantCulture) + "'";
                case bool b: return b ? "1" : "0";
                case IEnumerable<int> list: return string.Join(",", list.Select(i => i.ToString(CultureInfo.InvariantCulture)));
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return ToSql(value.ToString());
            }
        }
    }

    public static partial class Format
    {

        /// <summary>A value in a DataTable filter expression.</summary>
        public static string ToDataExpression(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>A value as the client shows it.</summary>
        public static string ToText(object v) => v switch
        {
            null or DBNull => null,
            DateTime d => d.ToString(Db.DateFormat, CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };
    }

    /// <summary>Typed reading of one value from SQL.</summary>
    public static class SqlSelect
    {
        static object _First(string sql)
        {
            var t = Db.Query(sql);
            return t.Rows.Count == 0 || t.Columns.Count == 0 || t.Rows[0][0] is DBNull ? null : t.Rows[0][0];
        }

        public static int GetInt32(string sql) => GetInt32(sql, 0);
        public static int GetInt32(string sql, int def)
        {
            var v = _First(sql);
            return v == null ? def : System.Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string sql) => GetString(sql, null);
        public static string GetString(string sql, string def)
        {
            var v = _First(sql);
            return v == null ? def : System.Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>Name of a subject (lcs.subjekty).</summary>
        public static string GetName(int recordNumber) =>
            GetString("select nazev_subjektu from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), "");

        /// <summary>Name of a record of the class: a subject's name, a nonsubject's column "nazev".</summary>
        public static string GetName(int recordNumber, int classNumber)
        {
            var cls = Repository.Class(classNumber);
            if (cls == null || cls.Subject) return GetName(recordNumber);
            return Db.Columns(cls.Table).Any(c => c.Name == "nazev") ? GetString("select nazev from lcs." + cls.Table + " where cislo_nonsubjektu=" + Format.ToSql(recordNumber), "") : "";
        }

        public static string GetReference(int recordNumber) =>
            GetString("select reference_subjektu from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), "");

        /// <summary>Reference of a record of the class: a subject's reference, a nonsubject's column "reference" if it has one.</summary>
        public static string GetReference(int recordNumber, int classNumber)
        {
            var cls = Repository.Class(classNumber);
            if (cls == null || cls.Subject) return GetReference(recordNumber);
            return Db.Columns(cls.Table).Any(c => c.Name == "reference") ? GetString("select reference from lcs." + cls.Table + " where cislo_nonsubjektu=" + recordNumber, "") : "";
        }

        public static void GetRefName(int recordNumber, out string reference, out string name)
        {
            reference = GetReference(recordNumber);
            name = GetName(recordNumber);
        }

        public static int GetFolderNumber(int recordNumber) => GetInt32("select cislo_poradace from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), 0);
        public static int GetClassNumber(int recordNumber) => GetInt32("select cislo_tridy from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), 0);

        public static T GetValue<T>(string sql) => Convert<T>(_First(sql));

        internal static T Convert<T>(object v)
        {
            if (v == null || v is DBNull) return default;
            var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (t == typeof(DateTime) && v is string s) return (T)(object)DateTime.Parse(s, CultureInfo.InvariantCulture);
            return (T)System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs a T-SQL statement that writes; returns the number of rows.</summary>
        public static int ExecuteNonQuery(string sql) => Db.Execute(sql);

        public static decimal GetDecimal(string sql) => GetValue<decimal?>(sql) ?? 0m;
        /// <summary>Relates an entry of a document to a subject (lcs.objektsubjekt).</summary>
        public static void AddDynamicEntryRelation(int document, int entry, int subject, int relation) =>
            Db.Execute("insert into lcs.objektsubjekt (cislo_vztahu, cislo_dokladu, cislo_objektu, cislo_subjektu) values (" + relation + "," + document + "," + entry + "," + subject + ")");
        public static long GetInt64(string sql, long def) => GetValue<long?>(sql) ?? def;
        public static DateTime GetDateTime(string sql, DateTime def) => GetValue<DateTime?>(sql) ?? def;
        public static Datastore RetrieveDatastore(string sql)
        {
            var ds = new Datastore();
            ds.SetSqlSelect(sql);
            ds.Retrieve();
            return ds;
        }
        public static decimal GetDecimal(string sql, decimal def) => GetValue<decimal?>(sql) ?? def;
        public static string GetCurrentUserEmailAddress() => GetString("select exchange_address from lcs.zamestnanci where cislo_subjektu=" + gCache.UserNumber, "");

        /// <summary>Records related to the record by a dynamic relation: its right sides where it stands left (Left, Side1, Minus), else its left sides.</summary>
        public static int GetRecordsForRelation(int relation, int recordNumber, RelationSide side, out Int32Array records)
        {
            bool left = side == RelationSide.Left || side == RelationSide.SubjektLeft || side == RelationSide.Side1 || side == RelationSide.Minus;
            return GetInt32Array("select " + (left ? "cislo_vztaz_subjektu" : "cislo_subjektu") + " from lcs.vztahysubjektu where cislo_vztahu=" + relation
                + " and " + (left ? "cislo_subjektu" : "cislo_vztaz_subjektu") + "=" + Format.ToSql(recordNumber) + " order by 1", out records);
        }

        public static void GetRefName(int recordNumber, int classNumber, out string reference, out string name)
        {
            reference = GetReference(recordNumber, classNumber);
            name = GetName(recordNumber, classNumber);
        }

        public static int GetDecimalArray(string sql, out DecimalArray values)
        {
            values = new DecimalArray();
            values.AddRange(Db.Query(sql).Rows.Cast<DataRow>().Where(r => !(r[0] is DBNull)).Select(r => System.Convert.ToDecimal(r[0], CultureInfo.InvariantCulture)));
            return values.Count;
        }

        public static int GetStringArray(string sql, out StringArray values)
        {
            values = new StringArray(Db.Query(sql).Rows.Cast<DataRow>().Select(r => r[0] is DBNull ? null : System.Convert.ToString(r[0], CultureInfo.InvariantCulture)));
            return values.Count;
        }

        public static int GetInt32Array(string sql, out Int32Array values)
        {
            values = new Int32Array(Db.Query(sql).Rows.Cast<DataRow>().Select(r => r[0] is DBNull ? 0 : System.Convert.ToInt32(r[0], CultureInfo.InvariantCulture)));
            return values.Count;
        }

        #region Attributes of a record: a column of its class's table
        /// <summary>The select of an attribute of a record ("select null" for a class that is not registered, such as of record 0).</summary>
        static string _AttributeSql(int classNumber, int recordNumber, string attribute)
        {
            var cls = Repository.Class(classNumber);
            if (cls == null) return "select null";
            string key = cls.Subject ? "cislo_subjektu" : "cislo_nonsubjektu";
            string table = cls.Table == null || (cls.Subject && attribute.EndsWith("_subjektu")) ? "subjekty" : cls.Table;
            return "select \"" + attribute + "\" from lcs." + table + " where " + key + "=" + Format.ToSql(recordNumber);
        }

        /// <summary>The name of the attribute at the position among the columns of the class's table.</summary>
        static string _Attribute(int classNumber, int position) => Db.Columns(Repository.Class(classNumber).Table)[position].Name;

        public static int GetAttributeInt32(int classNumber, int recordNumber, int position, bool noCache) => GetAttributeInt32(classNumber, recordNumber, _Attribute(classNumber, position));
        public static DateTime GetAttributeDateTime(int classNumber, int recordNumber, int position, bool noCache) =>
            GetValue<DateTime?>(_AttributeSql(classNumber, recordNumber, _Attribute(classNumber, position))) ?? DateTime.MinValue;
        public static string GetAttributeString(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetString(_AttributeSql(classNumber, recordNumber, attribute), "");
        public static int GetAttributeInt32(int classNumber, int recordNumber, string attribute) => GetInt32(_AttributeSql(classNumber, recordNumber, attribute), 0);
        public static int GetAttributeInt32(int classNumber, int recordNumber, string attribute, bool noCache) => GetAttributeInt32(classNumber, recordNumber, attribute);
        public static int GetAttributeInt32(int classNumber, int recordNumber, string attribute, bool noCache, int def) => GetInt32(_AttributeSql(classNumber, recordNumber, attribute), def);
        public static int GetAttributeInt32(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetAttributeInt32(classNumber, recordNumber, attribute);
        public static int GetAttributeInt32(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, int def) => GetInt32(_AttributeSql(classNumber, recordNumber, attribute), def);
        public static decimal GetAttributeDecimal(int classNumber, int recordNumber, string attribute, bool noCache, decimal def) => GetDecimal(_AttributeSql(classNumber, recordNumber, attribute), def);
        public static string GetAttributeString(int classNumber, int recordNumber, string attribute) => GetString(_AttributeSql(classNumber, recordNumber, attribute), "");
        public static string GetAttributeString(int classNumber, int recordNumber, string attribute, bool noCache, string def) => GetString(_AttributeSql(classNumber, recordNumber, attribute), def);
        public static string GetAttributeString(int classNumber, int recordNumber, string attribute, bool noCache) => GetString(_AttributeSql(classNumber, recordNumber, attribute), "");
        public static T GetAttribute<T>(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetAttribute<T>(new RecordId(classNumber, recordNumber), attribute, type);
        public static string GetAttributeString(int classNumber, int recordNumber, string attribute, Noris.Repo.Classes.AttributeTypes type, string def) => GetString(_AttributeSql(classNumber, recordNumber, attribute), def);
        public static T GetAttribute<T>(RecordId record, string attribute, Noris.Repo.Classes.AttributeTypes type) => GetValue<T>(_AttributeSql(record.ClassNumber, record.RecordNumber, attribute));

        public static void SetAttribute(int classNumber, int recordNumber, string attribute, bool noCache, object value)
        {
            var cls = Repository.Class(classNumber);
            Db.Execute("update lcs." + cls.Table + " set \"" + attribute + "\"=@v where " + (cls.Subject ? "cislo_subjektu" : "cislo_nonsubjektu") + "=" + Format.ToSql(recordNumber),
                new Dictionary<string, object> { ["@v"] = value });
        }
        #endregion
    }

    public struct RecordId
    {
        public RecordId(int classNumber, int recordNumber) { ClassNumber = classNumber; RecordNumber = recordNumber; }
        public int ClassNumber { get; }
        public int RecordNumber { get; }
    }

    /// <summary>A data store: a DataTable with the ERP's typed item access.</summary>
    public class Datastore : DataTable
    {
        public Datastore() { }
        public Datastore(string name) : base(name) { }

        public int RowCount() => Rows.Count;
        /// <summary>The page the datastore belongs to.</summary>
        public NrsDynamicPage Owner { get; set; }
        public DataContainer DataContainer { get; set; }
        Noris.UI.DataForm _form;
        /// <summary>The data form that shows the datastore in the client.</summary>
        public Noris.UI.DataForm Form => _form ??= new Noris.UI.DataForm { Ds = this, ControlId = TableName };
        Datastore _deleted;
        /// <summary>The rows DeleteRow removed, until the changes are saved.</summary>
        public Datastore Deleted => _deleted ??= (Datastore)Clone();

        public object GetItem(int row, string column) => Rows[row][column] is DBNull ? null : Rows[row][column];
        public T GetItem<T>(int row, string column) => SqlSelect.Convert<T>(GetItem(row, column));
        public int GetItemInt32(int row, string column) => GetItemInt32(row, column, 0);
        public string GetItemString(int row, string column) => GetItemString(row, column, null);
        public decimal GetItemDecimal(int row, string column) => GetItemDecimal(row, column, 0m);
        public DateTime GetItemDateTime(int row, string column) => GetItemDateTime(row, column, DateTime.MinValue);
        public void SetItem<T>(int row, string column, T value) => SetItem(row, column, (object)value);
        /// <summary>Sets a relation column without the edit's events.</summary>
        public void SetRelation(int row, string column, int? recordNumber) => SetItem(row, column, recordNumber == 0 ? null : recordNumber);
        public bool ColumnsContains(string column) => Columns.Contains(column);

        /// <summary>An empty datastore with the columns "name,type,…".</summary>
        public static Datastore CreateDatastore(string columns)
        {
            var ds = new Datastore();
            var p = columns.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int i = 0; i + 1 < p.Length; i += 2) ds.Columns.Add(p[i], NrsCowley.TypeOf(p[i + 1]));
            return ds;
        }
        public bool IsModified(int row, string column) =>
            Rows[row].RowState == DataRowState.Added || (Rows[row].RowState == DataRowState.Modified && !Equals(Rows[row][column, DataRowVersion.Original], Rows[row][column]));
        /// <summary>Removes every row.</summary>
        public new void Reset() => Rows.Clear();
        public void DeleteRow(int row)
        {
            if (Rows[row].RowState != DataRowState.Added) Deleted.ImportRow(Rows[row]);
            Rows.RemoveAt(row);
        }

        public bool HasChanges() => Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Unchanged) || (_deleted != null && _deleted.Rows.Count > 0);
        public bool IsRowModified(int row) => Rows[row].RowState == DataRowState.Modified;
        public bool IsRowNew(int row) => Rows[row].RowState == DataRowState.Added;
        /// <summary>The first row matching the filter expression ("column=value"), else -1.</summary>
        public int FindRow(string expression) => Find(expression);
        public int Find(string expression)
        {
            var found = Select(expression);
            return found.Length == 0 ? -1 : Rows.IndexOf(found[0]);
        }

        public int GetItemInt32(int row, int column, int def) => GetItemInt32(row, Columns[column].ColumnName, def);
        public decimal GetItemDecimal(int row, int column) => GetItemDecimal(row, Columns[column].ColumnName, 0m);
        public decimal GetItemDecimal(int row, int column, decimal def) => GetItemDecimal(row, Columns[column].ColumnName, def);
        public string GetItemString(int row, int column, string def) => GetItemString(row, Columns[column].ColumnName, def);

        /// <summary>Copies the values of the columns both rows have, but the excepted ones.</summary>
        public static void CopyValues(DataRow from, DataRow to, bool onlyNotNull, StringArray except)
        {
            foreach (DataColumn c in from.Table.Columns)
                if (to.Table.Columns.Contains(c.ColumnName) && !except.Contains(c.ColumnName) && !(onlyNotNull && from[c] is DBNull))
                    to[c.ColumnName] = from[c] is DBNull ? DBNull.Value : Db.ToColumn(from[c], to.Table.Columns[c.ColumnName].DataType);
        }

        public static object GetItem(DataRow row, string column) => row[column] is DBNull ? null : row[column];
        public static T GetItem<T>(DataRow row, string column) => SqlSelect.Convert<T>(GetItem(row, column));
        public static int GetItemInt32(DataRow row, string column) => GetItem<int>(row, column);
        public static int GetItemInt32(DataRow row, string column, int def) => GetItem(row, column) == null ? def : GetItem<int>(row, column);
        public static string GetItemString(DataRow row, string column) => GetItemString(row, column, null);
        public static decimal GetItemDecimal(DataRow row, string column, decimal def) => GetItem(row, column) == null ? def : GetItem<decimal>(row, column);
        public static string GetItemString(DataRow row, string column, string def) => GetItem(row, column) == null ? def : GetItem<string>(row, column);
        public static decimal GetItemDecimal(DataRow row, string column) => GetItem<decimal>(row, column);
        public static DateTime GetItemDateTime(DataRow row, string column, DateTime def) => GetItem(row, column) == null ? def : GetItem<DateTime>(row, column);
        public bool IsNull(int row, string column) => GetItem(row, column) == null;

        public string GetItemString(int row, string column, string def)
        {
            var v = GetItem(row, column);
            return v == null ? def : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public int GetItemInt32(int row, string column, int def)
        {
            var v = GetItem(row, column);
            return v == null ? def : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public decimal GetItemDecimal(int row, string column, decimal def)
        {
            var v = GetItem(row, column);
            return v == null ? def : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        public DateTime GetItemDateTime(int row, string column, DateTime def)
        {
            var v = GetItem(row, column);
            return v == null ? def : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        public void SetItem(int row, string column, object value)
        {
            if (!Columns.Contains(column)) throw Message.Fail("Sloupec " + column + " neexistuje v " + TableName + ".");
            Rows[row][column] = Db.ToColumn(value, Columns[column].DataType);
        }

        public void SetNull(int row, string column) => SetItem(row, column, null);
        public void SetNull(string column) => SetItem(0, column, null);

        string _sql;
        string[] _argNames = Array.Empty<string>();

        /// <summary>The SQL that Retrieve runs; its @names take Retrieve's values in order.</summary>
        public void SetSqlSelect(string sql, params string[] argNames)
        {
            _sql = sql;
            _argNames = argNames;
        }

        public int Retrieve(params object[] args)
        {
            Rows.Clear();
            var values = new Dictionary<string, object>();
            for (int i = 0; i < _argNames.Length && i < args.Length; i++) values[_argNames[i]] = args[i];
            Db.Query(_sql, values, this);
            return Rows.Count;
        }

        public int InsertRow()
        {
            Rows.Add(NewRow());
            return Rows.Count - 1;
        }
    }
}

namespace Noris.Srv
{
    /// <summary>A filter: conditions in plain SQL over the class's table; a stored filter is a row of
    /// lcs.filters. Conditions stand in groups: the groups are joined by "and", a group's conditions
    /// by its operator; a group made by NewRelation holds conditions over a related table.</summary>
    public class BigFilter
    {
        class Group
        {
            public string Link;
            public int Class;
            public RelationSide Side;
            public string Operator = "and";
            public readonly List<string> Conditions = new List<string>();
        }

        readonly List<Group> _groups = new List<Group>();
        public int FilterNumber { get; private set; }
        public int ClassNumber { get; private set; }
        public IEnumerable<string> Conditions => _groups.SelectMany(g => g.Conditions);

        public BigFilter() { }

        public BigFilter(int filterNumber)
        {
            if (filterNumber <= 0) return;
            var t = Db.Query("select cislo_tridy, podminka from lcs.filters where cislo_filtru=" + filterNumber);
            if (t.Rows.Count == 0) throw Message.Fail("Filtr " + filterNumber + " neexistuje.");
            FilterNumber = filterNumber;
            ClassNumber = t.Rows[0][0] is DBNull ? 0 : Convert.ToInt32(t.Rows[0][0]);
            if (!string.IsNullOrWhiteSpace(t.Rows[0][1] as string)) Add(0, (string)t.Rows[0][1]);
        }

        /// <summary>Empties the filter and sets its class.</summary>
        public void Reset(int classNumber)
        {
            _groups.Clear();
            ClassNumber = classNumber;
        }

        /// <summary>A condition into the group (0: a new group); returns the group.</summary>
        public int Add(int group, string condition)
        {
            if (group <= 0 || group > _groups.Count) { _groups.Add(new Group()); group = _groups.Count; }
            _groups[group - 1].Conditions.Add(condition);
            return group;
        }

        public int AddFilterAttribute(int group, string column, string op, object value) => Add(group, column + " " + op + " " + Format.ToSql(value));
        public int AddFilterAttribute(int group, string column, string op) => Add(group, column + " " + op);
        public int AddFilterRelation(int group, int relation, string column, string op, object value) =>
            column.StartsWith("lcs.vztahysubjektu.", StringComparison.OrdinalIgnoreCase)
                ? Add(group, "exists (select 1 from lcs.vztahysubjektu where cislo_vztahu=" + relation + " and cislo_subjektu={key} and " + column + " " + op + " " + Format.ToSql(value) + ")")
                : Add(group, column + " " + op + " " + Format.ToSql(value));
        /// <summary>A dynamic relation of the filtered record (its left side) to the value.</summary>
        public int AddFilterRelation(int group, int relation, RelationSide side, string op, object value) =>
            Add(group, "exists (select 1 from lcs.vztahysubjektu where cislo_vztahu=" + relation + " and cislo_subjektu={key} and cislo_vztaz_subjektu " + op + " " + Format.ToSql(value) + ")");
        public int AddFilterExpression(int group, string column, string expression) => Add(group, expression);

        /// <summary>A group of conditions over the table joined by the relation column "lcs.table.column".</summary>
        public int NewRelation(int classNumber, int relation, string column, RelationSide side)
        {
            _groups.Add(new Group { Link = column, Class = classNumber, Side = side });
            return _groups.Count;
        }

        public void SetLogicalOperator(int group, string op) => _groups[group - 1].Operator = op.ToLowerInvariant();

        /// <summary>The condition over the main table (its rows are lcs.table).</summary>
        public string Sql(string mainTable)
        {
            if (!Conditions.Any()) return "1=1";
            string main = "lcs." + mainTable;
            string key = mainTable == null ? "" : main + "." + (Db.Columns(mainTable).Any(c => c.Name == "cislo_subjektu") ? "cislo_subjektu" : "cislo_nonsubjektu");
            return string.Join(" and ", _groups.Where(g => g.Conditions.Count > 0).Select(g =>
            {
                string cond = "(" + string.Join(" " + g.Operator + " ", g.Conditions.Select(c => "(" + c.Replace("{key}", key) + ")")) + ")";
                if (g.Link == null) return cond;
                var parts = g.Link.Split('.');
                string linkTable = parts[0] + "." + parts[1];
                var cls = Repository.Class(g.Class);
                if (g.Side == RelationSide.Detail && !string.Equals(linkTable, main, StringComparison.OrdinalIgnoreCase))   // the main record's entries whose column points at a record of the class
                    return "exists (select 1 from " + linkTable + " join lcs." + cls.Table + " on lcs." + cls.Table + "." + (cls.Subject ? "cislo_subjektu" : "cislo_nonsubjektu")
                        + " = " + g.Link + " where " + linkTable + "." + key.Split('.').Last() + " = " + key + " and " + cond + ")";
                if (!string.Equals(linkTable, main, StringComparison.OrdinalIgnoreCase))
                    return "exists (select 1 from " + linkTable + " where " + g.Link + " = " + key + " and " + cond + ")";
                string other = g.Conditions.Select(c => System.Text.RegularExpressions.Regex.Match(c, @"lcs\.(\w+)\.").Groups[1].Value).First(t => t != mainTable);
                string otherKey = Db.Columns(other).Any(c => c.Name == "cislo_subjektu") ? "cislo_subjektu" : "cislo_nonsubjektu";
                return "exists (select 1 from lcs." + other + " where lcs." + other + "." + otherKey + " = " + g.Link + " and " + cond + ")";
            }));
        }

        public string Where => Sql(Repository.Class(ClassNumber)?.Table);

        /// <summary>Stores the filter as a new row of lcs.filters; returns its number.</summary>
        public int SaveAs(string name)
        {
            Db.Execute("insert into lcs.filters (nazev, cislo_tridy, podminka) values (@n, @c, @p)",
                new Dictionary<string, object> { ["@n"] = name, ["@c"] = ClassNumber, ["@p"] = SnapShot(true) });
            return (int)Db.LastInsertId();
        }

        public void Apply(SqlParser parser) { if (ClassNumber == 0) ClassNumber = parser.ClassNumber; }
        public bool WholeClass => true;
        /// <summary>The filter's condition as text.</summary>
        public string SnapShot(bool wholeClass) => Conditions.Count() == 1 ? Conditions.First() : Conditions.Any() ? Where : "";
    }

    public class SqlParser
    {
        string _sql;
        readonly int _folder;
        public SqlParser(string sql, int classNumber, int folderNumber) { _sql = sql; ClassNumber = classNumber; _folder = folderNumber; }
        public int ClassNumber { get; }
        public void Apply(BigFilter filter) => ApplyFiltersToSelect(ref _sql, ClassNumber, _folder, filter);
        public string BuildSql() => _sql;

        /// <summary>Adds the filters' conditions (over the class's table) to the select's where clause.</summary>
        public static void ApplyFiltersToSelect(ref string sql, int classNumber, int folderNumber, params BigFilter[] filters)
        {
            foreach (var f in filters.Where(f => f != null && f.Conditions.Any()))
            {
                string where = f.Sql(Repository.Class(classNumber)?.Table);
                // a table the select names by an alias: its columns are the alias's
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(sql, @"\blcs\.(\w+)\s+(?:as\s+)?(?!on\b|join\b|where\b|left\b|inner\b|order\b|group\b)(\w+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    where = System.Text.RegularExpressions.Regex.Replace(where, @"\blcs\." + m.Groups[1].Value + @"\.", m.Groups[2].Value + ".");
                sql += (System.Text.RegularExpressions.Regex.IsMatch(sql, @"\bwhere\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase) ? " and " : " where ") + where;
            }
        }
    }
}

namespace Noris.Repo
{
    /// <summary>The system's settings.</summary>
    public class SystemConfig
    {
        public static SystemConfig CurrentInfo { get; } = new SystemConfig();
        public string MainCurrencyCode => "CZK";
    }
}
