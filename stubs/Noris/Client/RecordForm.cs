// Stand-in of the ERP client (Helios Green / Noris), not the real one: a record form on the console.
// It reads the user's commands line by line and fires the instance's events as the real form does.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Noris.Srv;
using Noris.UI.Window;

namespace Noris.Clients
{
    public class RecordForm
    {
        public const string Help =
            "  show | set <sloupec> [hodnota] | rel <sloupec> <záznam|0> | button <položka> | codes <položka>\n" +
            "  lookup <sloupec> | run <akce> [parametr=hodnota …] | save | delete | duplicate | close";

        readonly NrsInstance _inst;
        readonly TextWriter _out;
        readonly WindowParamsEventArgs _window = new WindowParamsEventArgs();

        public RecordForm(NrsInstance instance, TextWriter output)
        {
            _inst = instance;
            _out = output;
            var setWindowParams = instance.GetType().GetMethod("SetWindowParams", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WindowParamsEventArgs) });
            setWindowParams?.Invoke(null, new object[] { _window });
        }

        /// <summary>Opens a new record (recordNumber 0) or an existing one.</summary>
        public void Open(int recordNumber)
        {
            if (recordNumber == 0)
            {
                if (!_window.Menu.Enabled("NEW")) Message.Error("V tomto okně nelze založit nový záznam.");
                _inst.Reset();
            }
            else _inst.Retrieve(recordNumber);
            Show();
        }

        /// <summary>Takes commands until "close" or the end of the input.</summary>
        public void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var p = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                if (p[0] == "close") return;
                try { _Command(p[0], p.Length > 1 ? p[1] : null, p.Length > 2 ? p[2] : null); }
                catch (NrsException) { }
            }
        }

        void _Editable()
        {
            if (_inst.FormProtected || (!_inst.IsNew && !_window.Menu.Enabled("UPDATE")))
                Message.Error("Záznam je chráněn proti změnám.");
        }

        void _Command(string cmd, string arg, string rest)
        {
            switch (cmd)
            {
                case "show": Show(); break;
                case "set":
                    _Editable();
                    _inst.DataContainer.SetItem(_inst.Master, 0, arg, string.IsNullOrEmpty(rest) ? null : rest);
                    break;
                case "rel":
                    _Editable();
                    _inst.DataContainer.SetRelation(_inst.Master, 0, arg, int.Parse(rest ?? "0"));
                    break;
                case "button": _inst.ClickButton(arg); break;
                case "codes":
                    foreach (var i in _inst.GetCodeTable(this, arg).All()) _out.WriteLine("  " + i.Code + " = " + i.Text);
                    break;
                case "lookup": Lookup(arg); break;
                case "run":
                    var c = NrsCowley.GetCowley(_inst.ClassNumber, arg, _inst.FolderNumber);
                    c.Initialize(_inst.RecordNumber, null);
                    c.Instance = _inst;
                    foreach (var a in (rest ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('=', 2)))
                        c.DialogAnswers[a[0]] = a.Length > 1 ? a[1].Replace("\\n", "\r\n") : "";
                    c.RunDialog();
                    break;
                case "save":
                    _Editable();
                    _inst.Update();
                    _out.WriteLine("Uloženo: záznam " + _inst.RecordNumber + " třídy " + _inst.ClassNumber + ".");
                    Show();
                    break;
                case "delete":
                    if (!_window.Menu.Enabled("DELETE") || _inst.FormProtected) Message.Error("Záznam nelze smazat.");
                    _inst.Delete();
                    _out.WriteLine("Smazáno.");
                    break;
                case "duplicate":
                    if (!_window.Menu.Enabled("NEW")) Message.Error("V tomto okně nelze založit nový záznam.");
                    _inst.Duplicate(_inst.RecordNumber);
                    Show();
                    break;
                default: _out.WriteLine("Neznámý příkaz. Příkazy formuláře:\n" + Help); break;
            }
        }

        /// <summary>The records a relation column offers: its class's table under the instance's filter.</summary>
        public void Lookup(string column)
        {
            var filter = _inst.GetRelationFilter(column);
            int target = _inst.RelationClass(column);
            _out.WriteLine("Vztah na třídu " + target + ", filtr: " + filter.Where);
            var cls = Repository.Class(target);
            if (cls == null) return;
            string sql = cls.Table == null
                ? "select cislo_subjektu, reference_subjektu, nazev_subjektu from lcs.subjekty where cislo_tridy=" + cls.Number + " and " + filter.Where
                : "select * from lcs." + cls.Table + " where " + filter.Where;
            foreach (DataRow r in Db.Query(sql).Rows) _out.WriteLine("  " + string.Join(" | ", r.ItemArray));
        }

        public void Show()
        {
            _out.WriteLine("Třída " + _inst.ClassNumber + ", pořadač " + _inst.FolderNumber + ", záznam " + (_inst.IsNew ? "nový" : _inst.RecordNumber.ToString())
                           + (_inst.FormProtected ? " (chráněný)" : ""));
            foreach (DataColumn c in _inst.Master.Columns)
                if (!_inst.Master.IsNull(0, c.ColumnName)) _out.WriteLine("  " + c.ColumnName + " = " + Format.ToText(_inst.Master.GetItem(0, c.ColumnName)));
        }
    }
}
