// Stand-in of the ERP client (Helios Green / Noris), not the real one: dialogs, record forms and
// questions on the console. The user's commands and answers are read line by line from Client.Input.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Clients
{
    /// <summary>The console the client reads the user's commands and answers from.</summary>
    public static class Client
    {
        public static TextReader Input = Console.In;
        public static TextWriter Output => Message.Output ?? Console.Out;

        /// <summary>The user's next line, null at the end of the input.</summary>
        public static string ReadLine() => Input.ReadLine();
    }

    /// <summary>A page (dialog) or a record form on the console.</summary>
    public class PageForm
    {
        public const string Help =
            "  show | set [<datastore> <řádek>] <sloupec> [hodnota] | rel [<datastore> <řádek>] <sloupec> <záznam|0>\n" +
            "  button <položka> | calendar <datum> | codes <položka> | lookup <sloupec> | menu <akce> | dblclick [<datastore> <řádek>] <sloupec>\n" +
            "  select <datastore> <řádek,…> | newrow [<datastore>] | delrow <datastore> <řádek> | run <akce> [parametr=hodnota …]\n" +
            "  input [<datastore> <řádek>] <sloupec> | save | delete | duplicate | close";

        readonly NrsDynamicPage _page;
        readonly NrsInstance _inst;
        readonly WindowParamsEventArgs _window = new WindowParamsEventArgs();
        readonly Menu _menu = new Menu();
        TextWriter _out => Client.Output;

        public PageForm(NrsDynamicPage page)
        {
            _page = page;
            _inst = page as NrsInstance;
            _window.FormData.Instance = _inst;
            var setWindowParams = page.GetType().GetMethod("SetWindowParams", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WindowParamsEventArgs) });
            setWindowParams?.Invoke(null, new object[] { _window });
        }

        /// <summary>Opens the page (a record form: a new record for 0; byUser: the user asked for it in a browse, where the window's NEW holds) and takes commands until "close".</summary>
        public void Open(int recordNumber = 0, bool byUser = false)
        {
            if (_inst != null)
            {
                _inst.IsForm = true;
                _inst.Init();
                if (recordNumber == 0)
                {
                    if (byUser && !_window.Menu.Enabled("NEW")) Message.Error("V tomto okně nelze založit nový záznam.");
                    _inst.Reset();
                }
                else _inst.Retrieve(recordNumber);
            }
            else
            {
                foreach (var ds in _page.DataContainer.Datastores) _page.Control(ds.Form);
                _page.Init();
                _page.PageRetrieveAfter();
                _page.Menu(_menu);
                _out.WriteLine("Okno: " + _page.GetTitle());
                foreach (var item in _menu.All().Where(i => i.Enable && !string.IsNullOrEmpty(i.Action)))
                    _out.WriteLine("  menu " + item.Action + " (" + item.Text + ")");
            }
            _inst?.DataChanged();
            Show();
            Current.Session.Pages[_page.PageId] = _page;
            try { _Loop(); }
            finally { _inst?.Closing(); Current.Session.Pages.Remove(_page.PageId); }
        }

        void _Loop()
        {
            string line;
            while ((line = Client.ReadLine()) != null)
            {
                var t = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                if (t.Count == 0) continue;
                if (t[0] == "close") return;
                try { _Command(t[0], t.Skip(1).ToList()); _inst?.DataChanged(); }   // the form protects its cells anew
                catch (NrsException) { }
                if (_page.CloseRequested) return;
            }
        }

        /// <summary>[datastore row] column value…: the datastore and row, else the master's row 0.</summary>
        (Datastore Ds, int Row, string Column, string Value) _Address(List<string> a)
        {
            int row = 0;
            var ds = a.Count >= 3 && int.TryParse(a[1], out row) ? _page.DataContainer.Datastores.FirstOrDefault(d => d.TableName == a[0]) : null;
            if (ds != null) a = a.Skip(2).ToList();
            else { ds = _page.DataContainer.Datastores[0]; row = 0; }
            return (ds, row, a[0], a.Count > 1 ? string.Join(" ", a.Skip(1)) : null);
        }

        void _Editable()
        {
            if (_inst != null && (_inst.FormProtected || (!_inst.IsNew && !_window.Menu.Enabled("UPDATE"))))
                Message.Error("Záznam je chráněn proti změnám.");
        }

        /// <summary>The addressed cell, when the record and the cell may be edited.</summary>
        (Datastore Ds, int Row, string Column, string Value) _EditableCell(List<string> a)
        {
            _Editable();
            var s = _Address(a);
            if (s.Ds.Form.IsCellProtected(s.Row, s.Column)) Message.Error("Položka " + s.Column + " je chráněna.");
            return s;
        }

        void _Command(string cmd, List<string> a)
        {
            switch (cmd)
            {
                case "show": Show(); break;
                case "set":
                    var s = _EditableCell(a);
                    _page.ChangeItem(s.Ds, s.Row, s.Column, s.Value, true);
                    break;
                case "rel":
                    var r = _EditableCell(a);
                    _page.ChangeRelation(r.Ds, r.Row, r.Column, int.Parse(r.Value ?? "0"), true);
                    break;
                case "button": _page.ClickButton(a[0]); break;
                case "calendar":   // the calendar control of the master moves to the date
                    var ds0 = _page.DataContainer.Datastores[0];
                    var old = ds0.GetItem(0, "kalendar") as DateTime? ?? DateTime.Today;
                    var date = DateTime.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture);
                    _page.ChangeItem(ds0, 0, "kalendar", date, true);
                    ds0.Form.MoveCalendar((date.Year - old.Year) * 12 + date.Month - old.Month);
                    break;
                case "codes":
                    var cd = _Address(a.Concat(new[] { "" }).ToList());
                    foreach (var i in _page.GetCodeTable(this, cd.Ds, cd.Row, cd.Column).All()) _out.WriteLine("  " + i.Code + " = " + i.Text);
                    break;
                case "lookup":
                    var l = _Address(a);
                    Lookup(l.Ds, l.Row, l.Column);
                    break;
                case "newrow":
                    if (_inst?.Entries != null && (a.Count == 0 || a[0] == _inst.Entries.TableName)) _inst.NewEntry();
                    else _page.DataContainer.Datastores[a[0]].InsertRow();
                    break;
                case "delrow":
                    if (_inst?.Entries != null && a[0] == _inst.Entries.TableName) _inst.DeleteEntry(int.Parse(a[1]));
                    else _page.DataContainer.Datastores[a[0]].DeleteRow(int.Parse(a[1]));
                    break;
                case "menu":
                    if (_menu.All().Any(i => i.Action == a[0] && !i.Enable)) Message.Error("Akce " + a[0] + " není dostupná.");
                    _page.MenuAction(a[0]);
                    break;
                case "dblclick":
                    var d = _Address(a);
                    _page.DoubleClick(d.Ds, d.Row, d.Column);
                    break;
                case "select":
                    var form = _page.DataContainer.Datastores[a[0]].Form;
                    form.UnselectAllRows();
                    foreach (var row in a[1].Split(',')) form.SelectRow(int.Parse(row), true);
                    break;
                case "run":
                    var c = NrsCowley.GetCowley(_inst.ClassNumber, a[0], _inst.FolderNumber);
                    c.Initialize(_inst.RecordNumber, null);
                    c.Instance = _inst;
                    c.ParentPageID = _page.PageId;
                    foreach (var p in System.Text.RegularExpressions.Regex.Split(string.Join(" ", a.Skip(1)), @" (?=\w+=)").Where(x => x != "").Select(x => x.Split('=', 2)))   // a value runs to the next " name="
                        c.DialogAnswers[p[0]] = p.Length > 1 ? p[1].Replace("\\n", "\r\n") : "";
                    c.RunDialog();
                    break;
                case "input":   // the input window registered for the column (lcs.vstupni_okna) edits its value
                    var iw = _EditableCell(a);
                    string typ = SqlSelect.GetString("select typ from lcs.vstupni_okna where cislo_tridy = " + Format.ToSql(_inst.ClassNumber) + " and " + Format.ToSql(iw.Column) + " like sloupec");
                    if (string.IsNullOrEmpty(typ)) Message.Error("Položka " + iw.Column + " nemá vstupní okno.");
                    var w = (NrsInputWindow)Activator.CreateInstance(Repository.ResolveType(typ));
                    w.Value = iw.Ds.GetItem(iw.Row, iw.Column) ?? "";
                    new PageForm(w).Open();
                    w.Closing();
                    if (!w.Canceled) _page.ChangeItem(iw.Ds, iw.Row, iw.Column, w.Value, true);
                    break;
                case "save":
                    if (_inst == null) { _page.PageUpdate(); break; }
                    _Editable();
                    _inst.Update();
                    _out.WriteLine("Uloženo: záznam " + _inst.RecordNumber + " třídy " + _inst.ClassNumber + ".");
                    Show();
                    break;
                case "delete":
                    if (!_window.Menu.Enabled("DELETE") || _inst.FormProtected) Message.Error("Záznam nelze smazat.");
                    _inst.Delete();
                    break;
                case "duplicate":
                    if (!_window.Menu.Enabled("NEW")) Message.Error("V tomto okně nelze založit nový záznam.");
                    _inst.Duplicate(_inst.RecordNumber);
                    Show();
                    break;
                default: _out.WriteLine("Neznámý příkaz. Příkazy okna:\n" + Help); break;
            }
        }

        /// <summary>The records a relation column offers: its class's table under the page's filter.</summary>
        public void Lookup(Datastore ds, int row, string column)
        {
            var browse = _page.GetRelationFilter(ds, row, column);
            var cls = Repository.Class(browse.ClassNumber);
            _out.WriteLine("Vztah na třídu " + browse.ClassNumber + ", filtr: " + browse.BigFilter.Sql(cls?.Table));
            if (cls != null) PrintBrowse(cls, browse.BigFilter, false);
        }

        /// <summary>Prints the records of the class under the filter (with entries: one line per entry).</summary>
        public static DataTable PrintBrowse(ClassInfo cls, BigFilter filter, bool entries)
        {
            string where = filter.Sql(cls.Table);
            string sql = cls.Table == null
                ? "select cislo_subjektu, reference_subjektu, nazev_subjektu from lcs.subjekty where cislo_tridy=" + cls.Number + " and " + where
                : cls.Subject ? "select " + (entries ? "p.cislo_objektu, " : "") + "lcs.subjekty.reference_subjektu, lcs.subjekty.nazev_subjektu, " + cls.Table + ".* from lcs." + cls.Table
                  + " join lcs.subjekty on lcs.subjekty.cislo_subjektu=lcs." + cls.Table + ".cislo_subjektu"
                  + (entries ? " join lcs." + cls.EntriesTable + " p on p.cislo_subjektu=lcs." + cls.Table + ".cislo_subjektu" : "") + " where " + where
                : "select * from lcs." + cls.Table + " where " + where;
            var t = Db.Query(sql);
            foreach (DataRow r in t.Rows) Client.Output.WriteLine("  " + string.Join(" | ", r.ItemArray.Select(Format.ToText)));
            return t;
        }

        public void Show()
        {
            var tab = _window.FormData.TabPageRelationInstanceId;
            if (_inst != null && tab != null && _inst.RecordNumber > 0)
            {
                SqlSelect.GetRecordsForRelation(tab.Relation, _inst.RecordNumber, tab.Side, out Int32Array related);
                _out.WriteLine("  záložka vztahu " + tab.Relation + ": " + string.Join(", ", related.Select(r => SqlSelect.GetReference(r))));
            }
            if (_inst != null)
                _out.WriteLine("Třída " + _inst.ClassNumber + ", pořadač " + _inst.FolderNumber + ", záznam " + (_inst.IsNew ? "nový" : _inst.RecordNumber.ToString())
                               + (_inst.FormProtected ? " (chráněný)" : ""));
            // the master's template (lcs.formulare) names the columns the form shows, empty ones too, but the hidden
            string template = _page.DataContainer.Datastores[0].Form.TemplateFrm;
            var shown = template == null ? null : (SqlSelect.GetString("select sloupce from lcs.formulare where sablona=" + Format.ToSql(template)) ?? "").Split(',')
                .Select(p => new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(p).Replace("%", ".*") + "$")).ToList();
            if (template != null) _out.WriteLine("  šablona " + template);
            foreach (var ds in _page.DataContainer.Datastores)
                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    if (_inst == null || i > 0 || ds != _inst.Master) _out.WriteLine("  [" + ds.TableName + " " + i + "]");
                    foreach (DataColumn c in ds.Columns)
                        if (shown != null && i == 0 && ds == _page.DataContainer.Datastores[0]
                            ? shown.Any(p => p.IsMatch(c.ColumnName)) && !ds.Form.IsCellInvisible(i, c.ColumnName) : !ds.IsNull(i, c.ColumnName))
                            _out.WriteLine("    " + c.ColumnName + " = " + Format.ToText(ds.GetItem(i, c.ColumnName)));
                }
        }
    }
}

namespace Noris.Srv
{
    /// <summary>Questions to the user, answered on the console: "a" (ano) is 0, anything else 1.</summary>
    public static class ModalWindows
    {
        public enum ButtonTypes { YesNo, YesNoCancel }
        /// <summary>The answers Ask returns.</summary>
        public static class AskResult { public const int No = 1; }

        public class AskData
        {
            public ButtonTypes ButtonType { get; set; }
            public string Text { get; set; }
            public string Title { get; set; }
        }

        /// <summary>"a" is 0 (yes), "z" (zrušit) 2 where the question offers cancel, anything else 1 (no).</summary>
        public static int Ask(AskData data)
        {
            int answer = YesNo(data.ButtonType == ButtonTypes.YesNoCancel ? 2 : 1, data.Text + (data.ButtonType == ButtonTypes.YesNoCancel ? " (z = zrušit)" : ""));
            return answer == 2 && data.ButtonType != ButtonTypes.YesNoCancel ? 1 : answer;
        }

        public static int YesNo(int defaultButton, string text, params object[] args)
        {
            Noris.Clients.Client.Output.WriteLine("OTÁZKA: " + Message.Text(text, args) + " [a/n]");
            string answer = Noris.Clients.Client.ReadLine()?.Trim().ToLowerInvariant();
            // When the input ends, this returns defaultButton without any answer, unlike a real
            // modal question dialog, which waits until the user picks a button.
            if (answer == null) return defaultButton;
            return answer is "a" or "ano" or "0" ? 0 : answer is "z" ? 2 : 1;
        }

        /// <summary>Offers the folders of the class; returns the chosen one (0: none).</summary>
        public static int SelectFolderClass(int classNumber)
        {
            Noris.Clients.Client.Output.WriteLine("POŘADAČ třídy " + classNumber + ":");
            foreach (System.Data.DataRow r in Db.Query("select cislo_poradace, nazev from lcs.poradace where cislo_tridy=" + classNumber).Rows)
                Noris.Clients.Client.Output.WriteLine("  " + r[0] + " | " + r[1]);
            return int.TryParse(Noris.Clients.Client.ReadLine()?.Trim(), out int folder) ? folder : 0;
        }

        /// <summary>A browse of the class: shows its records and takes the chosen numbers ("5,6"; empty: none).</summary>
        public static Int32Array OpenBrowse(Noris.Kernel.OpenBrowseData data)
        {
            Noris.Clients.Client.Output.WriteLine("VÝBĚR: " + (data.TitleText ?? Repository.Class(data.ClassNumber)?.Name));
            if (Noris.Clients.PageForm.PrintBrowse(Repository.Class(data.ClassNumber), data.BigFilter ?? new BigFilter(), false).Rows.Count == 0) return new Int32Array();
            string line = Noris.Clients.Client.ReadLine()?.Trim();
            return new Int32Array(string.IsNullOrEmpty(line) ? new int[0] : line.Split(',').Select(int.Parse));
        }
    }

    /// <summary>Browse windows of the client.</summary>
    public static class Windows
    {
        public static bool Exists(string pageId) => Current.Session.GetDynamicPage(pageId) != null;
        /// <summary>Reads the form's record again.</summary>
        public static void RetrieveForm(string pageId) { if (Current.Session.GetDynamicPage(pageId) is NrsInstance i && i.RecordNumber > 0) i.Retrieve(i.RecordNumber); }

        /// <summary>Shows the records of the class under the filter.</summary>
        public static void OpenBrowse(Noris.Kernel.OpenBrowseData data)
        {
            Noris.Clients.Client.Output.WriteLine("PŘEHLED: třída " + data.ClassNumber);
            Noris.Clients.PageForm.PrintBrowse(Repository.Class(data.ClassNumber), data.BigFilter ?? new BigFilter(), false);
        }
    }
}

namespace Noris.UI
{
    /// <summary>The filter editor: shows the filter's condition and takes a new one (plain SQL over the
    /// class's table) on the console; an empty line keeps the filter, "-" removes it.</summary>
    public class BrowseFilterDP
    {
        public enum ButtonType { Empty, SQL }
        public BrowseFilterDP(int filterNumber, int classNumber) { BrowseFilterNumber = filterNumber; _class = classNumber; }
        readonly int _class;
        public string PresetFilterName { get; set; }
        public List<ButtonType> AvailableButtons { get; } = new List<ButtonType>();
        public int BrowseFilterNumber { get; private set; }

        public void OpenDialog()
        {
            var current = new Noris.Srv.BigFilter(BrowseFilterNumber);
            Noris.Clients.Client.Output.WriteLine("FILTR " + PresetFilterName + " nad třídou " + _class + ": " + current.SnapShot(true) + " (nová podmínka SQL, prázdný řádek ponechá, - zruší)");
            string line = Noris.Clients.Client.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(line)) return;
            if (line == "-") { BrowseFilterNumber = 0; return; }
            var filter = new Noris.Srv.BigFilter();
            filter.Reset(_class);
            filter.Add(0, line);
            BrowseFilterNumber = filter.SaveAs(PresetFilterName);
        }
    }
}
