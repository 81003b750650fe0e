/*
 * Static helpers for data forms: they set per-cell protection in a row, report empty required
 * columns, map external codes to message ids and build drop-down code tables from SQL. Three table
 * builders read the current row of a Datastore and add a join only for a filter column that exists
 * and is non-null, so the offered values narrow as the row is filled in. The Refresh methods
 * rebuild such a table, clear a current value that is no longer offered and pass the list to the
 * form through ApplyDDLB. Two more helpers return a SQL predicate for a selected group and the
 * related subject numbers of a customer.
 */
using System;
using System.Data;
using System.Linq;

using Noris.Common;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using static Noris.UI.DataForm;
using Noris.UI.Window;

using Noris.LCS.Base;
using System.Text.RegularExpressions;

namespace Noris.Cyvelin.Synebex
{
	public class GlobalsIntern
	{
        /// <summary>
        /// Protect/Unprotect all columns, except lockedColumns in the specified row.
        /// </summary>
        /// <param name="ds">Data source</param>
        /// <param name="rowNumber">Row number to protect/unprotect</param>
        /// <param name="lockedColumns">StringArray of names of columns to lock</param>
        internal static void Protect(Datastore ds, int rowNumber, StringArray lockedColumns)
        {
            // A null list is treated as empty, so every column in the row ends up unprotected.
            if (lockedColumns == null)
                lockedColumns = new StringArray();

            // Every column gets an explicit CellProtect call with true or false, so a column that
            // is not listed is actively unprotected rather than left as it was.
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                string columnName = ds.Columns[i].ColumnName;
                bool isLocked;

                // Columns ending in "_refer" or "_nazev" follow the lock state of their base
                // column, e.g. "zakaznik_refer" is locked when "zakaznik" is listed. Names of six
                // characters or fewer are compared whole, which also keeps the Substring call in
                // range.
                if (columnName.Length > 6)
                {
                    string columnNameSuffix = columnName.Substring(columnName.Length - 6, 6);
                    if (columnNameSuffix == "_refer" || columnNameSuffix == "_nazev")
                        isLocked = lockedColumns.Contains(columnName.Substring(0, columnName.Length - 6));
                    else
                        isLocked = lockedColumns.Contains(columnName);
                }
                else
                    isLocked = lockedColumns.Contains(columnName);

                ds.Form.CellProtect(rowNumber, columnName, isLocked);
            }
        }

        /// <summary>
        /// Run checks on datastore and possibly generate an error. Not-null check and so on
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="classNumber"></param>
        /// <param name="IsEntry">true if entry table, false if master table.</param>
        /// <param name="columnNames"></param>
        internal static void NotNullCheck(Datastore ds, int classNumber, bool IsEntry, StringArray columnNames)
        {
            string tableName;
            // IsEntry picks the class's entries table, otherwise its master table; the trailing
            // dot lets the bare column name be appended directly to form the lookup key.
            if (IsEntry)
                tableName = Classes.GetEntriesTable(classNumber) + ".";
            else
                tableName = Classes.GetMasterTable(classNumber) + ".";

            string columnNameNoTable;
            foreach (string columnName in columnNames)
            {
                // Removes everything through the last dot when the name has at least two dots,
                // e.g. "lcs.tabulka.sloupec" becomes "sloupec"; a name with one dot or none is
                // left unchanged.
                columnNameNoTable = Regex.Replace(columnName, "^(.)+\\.(.)+\\.", "");
                // Every row is checked, so Message.Error is called once per null cell, not once
                // per column.
                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    if (ds.IsNull(i, columnNameNoTable))
                    {
                        // A relation column is reported by its relation name with
                        // GatSynebex000002; any other column by its attribute name with
                        // GatSynebex000001.
                        if (Relations.IsRelationColumn(classNumber, tableName + columnNameNoTable))
                            Message.Error("GatSynebex000002"
                                , Relations.GetName(classNumber, tableName + columnNameNoTable));
                        else
                            Message.Error("GatSynebex000001"
                                , Attributes.GetName(classNumber, tableName + columnNameNoTable));
                    }
                }
            }
        }

        internal static string GetWebflexMessage(string code)
        {
            string msg;
            // Only four codes are mapped to message ids; any other code, null included, yields an
            // empty string.
            switch (code)
            {
                case "001":
                    msg = "GatSynebex000018";
                    break;
                case "005":
                    msg = "GatSynebex000019";
                    break;
                case "010":
                    msg = "GatSynebex000020";
                    break;
                case "011":
                    msg = "GatSynebex000021";
                    break;
                default:
                    msg = string.Empty;
                    break;
            }

            return msg;
        }

        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableForLineatura(Datastore ds, int row)
        {
            CodeTable ct = new CodeTable();
            // Starts as an unfiltered distinct list; each filter below appends a join only when
            // its column exists in ds and is non-null at row, so a missing or empty filter widens
            // the list instead of emptying it.
            string qu = "select distinct l.lineatura from lcs.lineatura_22 l";
            if(ds.Columns.Contains("rozliseni") && !ds.IsNull(row, "rozliseni"))
            {
                int rozliseniId = ds.GetItemInt32(row, "rozliseni");
                // Links each lineatura to the row's rozliseni through the relation table; the rip
                // filter below uses the separate alias vs2, so both joins can be present together.
                qu += " join lcs.vztahysubjektu vs on vs.cislo_vztahu=22812 and l.cislo_nonsubjektu = vs.cislo_subjektu";
                qu += " join lcs.rozliseni_22 r on vs.cislo_vztaz_subjektu=r.cislo_nonsubjektu and r.rozliseni = " + Format.ToSql(rozliseniId);
            }
            if (ds.Columns.Contains("rip") && !ds.IsNull(row, "rip")) {
                int rip = ds.GetItemInt32(row, "rip");
                qu += " join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=23622 and l.cislo_nonsubjektu = vs2.cislo_subjektu and vs2.cislo_vztaz_subjektu = " + Format.ToSql(rip);
            }

            // ORDER BY has to come after all joins, so any new filter belongs above this line.
            qu += " order by l.lineatura";

            SqlSelect.GetInt32Array(qu, out Int32Array names);
            foreach (int moznost in names)
                ct.AddCodeTableItem(moznost, moznost.ToString() + "/" + Format.NumberToString(moznost / 2.54m, "L10;D1;T0;Z1"), true);
            return ct;
        }
        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableRozliseni(Datastore ds, int row)
        {
            CodeTable ct = new CodeTable();
            // Same pattern as the lineatura list, filtered here by the row's vystupni_zarizeni and
            // rip.
            string qu = "select distinct r.rozliseni from lcs.rozliseni_22 r";
            if (ds.Columns.Contains("vystupni_zarizeni") && !ds.IsNull(row, "vystupni_zarizeni"))
            {
                int vystupni_zarizeni = ds.GetItemInt32(row, "vystupni_zarizeni");
                qu += " join lcs.vztahysubjektu vs3 on vs3.cislo_vztahu=22892 and r.cislo_nonsubjektu = vs3.cislo_vztaz_subjektu and vs3.cislo_subjektu = " + Format.ToSql(vystupni_zarizeni);
            }
            if (ds.Columns.Contains("rip") && !ds.IsNull(row, "rip")) {
                int rip = ds.GetItemInt32(row, "rip");
                // The rip filter needs two joins: vs reaches the subject related to the rozliseni
                // over the relation the lineatura query also uses, and vs2 requires that subject
                // to be related to the row's rip.
                qu += " join lcs.vztahysubjektu vs on vs.cislo_vztahu=22812 and r.cislo_nonsubjektu = vs.cislo_vztaz_subjektu";
                qu += " join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=23622 and vs.cislo_subjektu = vs2.cislo_subjektu and vs2.cislo_vztaz_subjektu = " + Format.ToSql(rip);
            }
            qu += " order by r.rozliseni";

            SqlSelect.GetInt32Array(qu, out Int32Array names);
            foreach (int moznost in names)
                ct.AddCodeTableItem(moznost, moznost.ToString(), true);
            return ct;
        }

        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableRastr(Datastore ds, int row)
        {
            CodeTable ct = new CodeTable();
            string qu = "select distinct r.cislo_subjektu, r.reference_subjektu from lcs.rastr_22 r";
            if (ds.Columns.Contains("rip") && !ds.IsNull(row, "rip")) 
            {
                int rip = ds.GetItemInt32(row, "rip");
                qu += " join lcs.vztahysubjektu vs on vs.cislo_vztahu in (25129,25130) and r.cislo_subjektu = vs.cislo_subjektu and vs.cislo_vztaz_subjektu = " + Format.ToSql(rip);
            }
            // The WHERE clause is appended after the optional join, so the folder condition
            // applies with or without the rip filter.
            qu += " where r.cislo_poradace = 22386 order by r.reference_subjektu";

            // Two columns are read here: the subject number becomes the key and its reference the
            // label.
            Datastore ds2 = SqlSelect.RetrieveDatastore(qu);
            for (int i = 0; i < ds2.RowCount(); i++)
            {
                ct.AddCodeTableItem(ds2.GetItemInt32(i, "cislo_subjektu"), ds2.GetItemString(i, "reference_subjektu"), true);
            }
            return ct;
        }

        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableSoutisk(string colname, int folderNumber)
        {
            CodeTable ct = new CodeTable();
            string qu = "select s.nazev_subjektu, s.nazev_subjektu from lcs.soutisk_znacky z"
                + " join lcs.subjekty s on s.cislo_subjektu=z.cislo_subjektu"
                + " where s.cislo_poradace = 22032";

            // The folder number selects which flag column of soutisk_znacky must be 'A'; an
            // unknown folder adds no flag condition, so every mark in the fixed folder is offered.
            switch (folderNumber)
            {
                case 22006:
                    qu += " and z.tasky = 'A'";
                    break;
                case 22007:
                    // In folder 22007 only colname "soutisk_co" uses the pytle flag; any other
                    // column name uses pytle_prelep.
                    if (colname == "soutisk_co")
                        qu += " and z.pytle = 'A'";
                    else
                        qu += " and z.pytle_prelep='A'";
                    break;
                case 22008:
                    qu += " and z.pasy = 'A'";
                    break;
                case 22029:
                    qu += " and z.etikety = 'A'";
                    break;
                case 22009:
                    qu += " and z.vlna = 'A'";
                    break;
            }

            // Each returned name serves as both key and label of its item.
            SqlSelect.GetStringArray(qu, out StringArray names);
            foreach (string moznost in names)
                ct.AddCodeTableItem(moznost, moznost.ToString(), true);
            return ct;
        }
        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableSoutiskKde(string colname, int folderNumber)
        {
            CodeTable ct = new CodeTable();
            // Same as GetCodeTableSoutisk but with a different folder number, and in folder 22007
            // the pytle flag is chosen by colname "soutisk_kde".
            string qu = "select s.nazev_subjektu, s.nazev_subjektu from lcs.soutisk_znacky z"
             + " join lcs.subjekty s on s.cislo_subjektu=z.cislo_subjektu"
             + " where s.cislo_poradace = 22033";

            switch (folderNumber)
            {
                case 22006:
                    qu += " and z.tasky = 'A'";
                    break;
                case 22007:
                    if (colname == "soutisk_kde")
                        qu += " and z.pytle = 'A'";
                    else
                        qu += " and z.pytle_prelep='A'";
                    break;
                case 22008:
                    qu += " and z.pasy = 'A'";
                    break;
                case 22029:
                    qu += " and z.etikety = 'A'";
                    break;
                case 22009:
                    qu += " and z.vlna = 'A'";
                    break;
            }

            SqlSelect.GetStringArray(qu, out StringArray names);
            foreach (string moznost in names)
                ct.AddCodeTableItem(moznost, moznost.ToString(), true);
            return ct;
        }
        /// <summary>
        /// Generates CODE TABLE
        /// </summary>
        /// <returns></returns>
        internal static CodeTable GetCodeTableForMinDot()
        {
            CodeTable ct = new CodeTable();
            // Unfiltered list with decimal keys; labels use the same number format as the
            // lineatura label.
            string qu = "select mindot from lcs.mindot_22 order by mindot";
            SqlSelect.GetDecimalArray(qu, out DecimalArray names);
            foreach (decimal moznost in names)
                ct.AddCodeTableItem(moznost, Format.NumberToString(moznost, "L10;D1;T0;Z1"), true);
            return ct;
        }



        internal static void LineaturaRefresh(Datastore ds, int row)
        {
            // The table is built once from the row and reused for every matching column.
            CodeTable ctLineatura = GlobalsIntern.GetCodeTableForLineatura(ds, row);
            StringArray lineaturaNames = new StringArray();
            foreach (DataColumn c in ds.Columns)
            {
                // The prefix match also takes a column named exactly "lineatura".
                if (c.ColumnName.StartsWith("lineatura"))
                {
                    lineaturaNames.Add(c.ColumnName);
                }
            }
            foreach (string lineaturaName in lineaturaNames)
            {
                CodeTableEventArgs ev = new CodeTableEventArgs()
                {
                    ActualItem = lineaturaName,
                    CodeTable = ctLineatura
                };

                int lin = ds.GetItemInt32(row, lineaturaName);
                // A value that is no longer offered is cleared before the list is applied, so the
                // cell does not keep a value outside the new list.
                if (!ev.CodeTable.Items.ContainsKey(lin))
                    ds.SetNull(row, lineaturaName);
                ds.Form.ApplyDDLB(ev);
            }

        }
        internal static void RastrRefresh(Datastore ds, int row)
        {
            CodeTable ctRastr = GlobalsIntern.GetCodeTableRastr(ds, row);
            StringArray rastrNames = new StringArray();
            foreach (DataColumn c in ds.Columns)
            {
                // The underscore is required, so a column named just "rastr" is not refreshed.
                if (c.ColumnName.StartsWith("rastr_"))
                {
                    rastrNames.Add(c.ColumnName);
                }
            }
            foreach (string rastrName in rastrNames)
            {
                CodeTableEventArgs ev = new CodeTableEventArgs()
                {
                    ActualItem = rastrName,
                    CodeTable = ctRastr
                };

                int rast = ds.GetItemInt32(row, rastrName);
                if (!ev.CodeTable.Items.ContainsKey(rast))
                    ds.SetNull(row, rastrName);
                ds.Form.ApplyDDLB(ev);
            }

        }


        internal static void RozliseniRefresh(Datastore ds, int row)
        {
            // Because the lineatura list filters on rozliseni, clearing rozliseni here changes
            // what a later LineaturaRefresh on the same row offers.
            CodeTable ctRozliseni = GlobalsIntern.GetCodeTableRozliseni(ds, row);
            string rozliseniName = "rozliseni";

            CodeTableEventArgs ev = new CodeTableEventArgs()
            {
                ActualItem = rozliseniName,
                CodeTable = ctRozliseni
            };
            

            // Only the single "rozliseni" column is refreshed, and it is read without the
            // existence check the filter columns get.
            int roz = ds.GetItemInt32(row, rozliseniName);
            if (!ev.CodeTable.Items.ContainsKey(roz))
                ds.SetNull(row, rozliseniName);
            ds.Form.ApplyDDLB(ev);


        }

        internal static string GetSqlProSkupinu(string columnName, int skupina)
        {
            // Returns a predicate, not a full query: columnName is inserted verbatim and the group
            // number through Format.ToSql, giving e.g. "s.cislo_subjektu in ( select
            // cislo_subjektu from lcs.subjekt_hledspec where cislo_selected = …)".
            string stat = columnName + " in ( select cislo_subjektu from lcs.subjekt_hledspec where cislo_selected = " + Format.ToSql(skupina) + ")";
            return stat;
        }

        /// <summary>
        /// Gets all possible printers for the customer
        /// </summary>
        /// <param name="zakaznik"></param>
        /// <returns></returns>
        internal static Int32Array GetTiskarny(int zakaznik)
        {            
            // Reads the subject numbers related to the customer over one fixed relation number and
            // returns the array as SqlSelect fills it.
            SqlSelect.GetInt32Array("select cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu = 22007 and cislo_subjektu = " + Format.ToSql(zakaznik), out Int32Array names);
            return names;
        }
    }
}
