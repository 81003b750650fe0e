/*
 * Builds Datastore objects over SQL text in several forms: one not yet loaded with named
 * parameters, one loaded at once, the first row of a loaded one, or an empty one with typed
 * columns. Parameter and column strings are flat comma lists of name,type pairs, with entries
 * trimmed and empty ones dropped. A second namespace block adds two class-number constants.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Noris.Cyvelin.VD
{
    /// <summary>Vytváření datastorů nad SQL.</summary>
    public static class VD
    {
        /// <summary>Datastore nad SQL, zatím nenačtený.</summary>
        public static Datastore SqlSelect_CreateDatastore(string sql) => SqlSelect_CreateDatastore(sql, "");

        /// <summary>Datastore nad SQL s parametry "@nazev,typ,…"; Retrieve(object[]) dosadí hodnoty.</summary>
        public static Datastore SqlSelect_CreateDatastore(string sql, string parametry)
        {
            var ds = new Datastore();
            string[] p = parametry.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Only the even entries, the names, reach SetSqlSelect and the types are dropped, so
            // "@id,int,@od,date" passes just @id and @od.
            ds.SetSqlSelect(sql, p.Where((x, i) => i % 2 == 0).ToArray());
            return ds;
        }

        /// <summary>Datastore nad SQL, načtený.</summary>
        public static Datastore SqlSelect_RetrieveDatastore(string sql)
        {
            var ds = SqlSelect_CreateDatastore(sql);
            ds.Retrieve();
            return ds;
        }

        /// <summary>První řádek výsledku, nebo null.</summary>
        public static DataRow SqlSelect_RetrieveDataRow(string sql)
        {
            var ds = SqlSelect_RetrieveDatastore(sql);
            return ds.Rows.Count > 0 ? ds.Rows[0] : null;
        }

        /// <summary>Prázdný datastore se sloupci "nazev,typ,…".</summary>
        public static Datastore DataStore_CreateDatastore(string sloupce)
        {
            var ds = new Datastore();
            string[] p = sloupce.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Pairs are read two at a time; a trailing name with no type is skipped because i + 1
            // must stay inside the array.
            for (int i = 0; i + 1 < p.Length; i += 2) ds.Columns.Add(p[i], NrsCowley.TypeOf(p[i + 1]));
            return ds;
        }
    }
}

namespace Noris.Cyvelin.VD
{
    /// <summary>Čísla tříd.</summary>
    public static class CislaTrid
    {
        public const int Zakazky = 22017;
        public const int polozky = 22016;
    }
}
