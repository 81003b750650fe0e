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
    }

    public class StringArray : List<string>
    {
        public StringArray() { }
        public StringArray(IEnumerable<string> items) : base(items) { }
        public int Length => Count;
    }

    /// <summary>Values written into SQL text.</summary>
    public static partial class Format
    {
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
            return v == null ? def : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string sql) => GetString(sql, null);
        public static string GetString(string sql, string def)
        {
            var v = _First(sql);
            return v == null ? def : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>Name of a subject (lcs.subjekty).</summary>
        public static string GetName(int recordNumber) =>
            GetString("select nazev_subjektu from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), "");

        /// <summary>Name of a record of the class: a subject's name, a nonsubject's column "nazev".</summary>
        public static string GetName(int recordNumber, int classNumber)
        {
            var cls = Repository.Class(classNumber);
            if (cls == null || cls.Subject) return GetName(recordNumber);
            return GetString("select nazev from lcs." + cls.Table + " where cislo_nonsubjektu=" + Format.ToSql(recordNumber), "");
        }

        public static string GetReference(int recordNumber) =>
            GetString("select reference_subjektu from lcs.subjekty where cislo_subjektu=" + Format.ToSql(recordNumber), "");
    }

    /// <summary>A data store: a DataTable with the ERP's typed item access.</summary>
    public class Datastore : DataTable
    {
        public Datastore() { }
        public Datastore(string name) : base(name) { }

        public int RowCount => Rows.Count;

        public object GetItem(int row, string column) => Rows[row][column] is DBNull ? null : Rows[row][column];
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
            if (!Columns.Contains(column)) throw new NrsException("Sloupec " + column + " neexistuje v " + TableName + ".");
            Rows[row][column] = Db.ToColumn(value, Columns[column].DataType);
        }

        public void SetNull(int row, string column) => SetItem(row, column, null);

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
