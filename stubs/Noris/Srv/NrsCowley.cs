// Stand-in of the ERP platform (Helios Green / Noris), not the real one: functions over records
// (NrsCowley) with their life cycle Init, SetParams, parameter dialog, CheckParams, action, Done.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Noris.Srv
{
    public interface INrsCowley : IDisposable
    {
        bool ParamsOK { get; set; }
        Datastore Params { get; }
        Int32Array ResultSet { get; }
        void Initialize(Int32Array records, object caller);
        void Initialize(int record, object caller);
        void Run();
        void RunDialog();
    }

    public enum AuditResult { Yes, YesButNotActed }
    public class InitParamsEventArgs : EventArgs { public bool Visible { get; set; } = true; }

    /// <summary>The progress bar of a function.</summary>
    public class Progress
    {
        public int Position { get; private set; }
        public void Init(int from, int to) => Position = from;
        public void DoProgressRelative(int step) => Position += step;
    }

    public interface IEnableFunctionExtenders { }
    public class FunctionExtenderEventArgs : EventArgs { }

    /// <summary>A function extender: registered for a function number in db/ (lcs.rozsireni, 'F'), it gets every new run of the function.</summary>
    public interface IFunctionExtender
    {
        void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e);
    }

    public class NrsCowley : INrsCowley, IEnableFunctionExtenders
    {
        /// <summary>Stored parameter sets of functions (lcs.noris_functions_params: "name=value;…").</summary>
        public static class FunctionImplicitParams
        {
            public static Dictionary<string, string> GetParameters(int parameterSet) =>
                (SqlSelect.GetString("select parametry from lcs.noris_functions_params where cislo_nonsubjektu=" + parameterSet, "") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1] : null);

            public static void ImportData(DataContainer container, Dictionary<string, string> parameters)
            {
                var ds = container.Datastores["params"];
                foreach (var p in parameters.Where(p => ds.Columns.Contains(p.Key))) ds.SetItem(0, p.Key, p.Value);
            }
        }

        public event EventHandler<DoneEventArgs> DoneEvent;
        /// <summary>The function's parameters as the page data of its dialog.</summary>
        public DataContainer DataContainer { get; }
        readonly ParamsPage _page;

        public NrsCowley()
        {
            _page = new ParamsPage { Cowley = this };
            DataContainer = new DataContainer(_page);
        }

        /// <summary>The parameter dialog: its drop-downs and lookups are the function's; a parameter whose type is a class number is a relation to that class.</summary>
        class ParamsPage : NrsDynamicPage
        {
            internal NrsCowley Cowley;
            internal readonly Dictionary<string, int> Relations = new();
            protected override void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e) => Cowley.FormCodeTable(dataForm, e);
            protected override void RelationData(RelationDataEventArgs e) => Cowley.RelationData(e);
            protected override void RelationFill(RelationFillEventArgs e) => Cowley.RelationFill(e);
            internal override RelationInfo RegisteredRelation(Datastore ds, string column) => Relations.TryGetValue(column, out int c) ? new RelationInfo { ToClass = c, Column = column } : null;
        }

        /// <summary>The dialog takes a typed value as the client's drop-down and lookup do: only one they offer.</summary>
        void _CheckDialogValue(string column)
        {
            object value = Params.GetItem(0, column);
            var codes = _page.GetCodeTable(null, Params, 0, column);
            if (value != null && (codes.Items.Count > 0 || codes.Select != null) && !codes.All().Any(i => i.Code == Format.ToText(value)))
                Message.Error("Hodnota %0 parametru %1 není v nabídce.", value, column);
            if (value == null || _page.RegisteredRelation(Params, column) == null) return;
            var browse = _page.GetRelationFilter(Params, 0, column);
            browse.BigFilter.Add(0, "{key} = " + Format.ToSql(value));
            string table = Repository.Class(browse.ClassNumber).Table;
            if (SqlSelect.GetInt32("select count(*) from lcs." + table + " where " + browse.BigFilter.Sql(table)) == 0) Message.Error("Záznam %0 parametru %1 není v nabídce.", value, column);
        }
        /// <summary>The function runs for a user (RunDialog).</summary>
        public bool Interactive => IsClient;
        /// <summary>The function is being configured, not run.</summary>
        public bool ConfigMode => false;
        public int GetFolderNumber() => FolderNumber;
        public class InitEventArgs : EventArgs { }
        public class SetParamsEventArgs : EventArgs { }
        public class CheckParamsEventArgs : EventArgs { }
        public class DoneEventArgs : EventArgs { public AuditResult AuditResult { get; internal set; } = AuditResult.Yes; }

        public Progress Progress { get; } = new Progress();
        public UserData UserData { get; } = new UserData();
        /// <summary>The function runs for a user at the client (RunDialog), not in the background.</summary>
        public bool IsClient { get; private set; }
        public int ClassNumber { get; internal set; }
        public int FolderNumber { get; internal set; }
        public string Action { get; internal set; }
        public Int32Array RecordNumbers { get; internal set; } = new Int32Array();
        public int RecordNumbersClassNumber => ClassNumber;
        /// <summary>The record of the form the function was started from.</summary>
        public NrsInstance Instance { get; set; }
        public Datastore Params { get; internal set; }
        public Int32Array ResultSet { get; } = new Int32Array();
        public Datastore OutputParams { get; set; }
        public bool ParamsOK { get; set; }
        public bool InnerCowley { get; internal set; }
        /// <summary>The user selected every row of the browse (the stand-in's start always names the records).</summary>
        public bool SelectedAllRows => false;
        public string RecordNumbersSelect => "select " + string.Join(" union select ", RecordNumbers.DefaultIfEmpty(0));
        /// <summary>The values the user typed into the parameter dialog (the start's param=value).</summary>
        public Dictionary<string, string> DialogAnswers { get; } = new Dictionary<string, string>();

        public static NrsCowley GetCowley(int classNumber, string action, int folderNumber, bool innerCowley) => GetCowley(classNumber, action, folderNumber);

        public static NrsCowley GetCowley(int classNumber, string action, int folderNumber)
        {
            var f = Repository.Function(classNumber, action) ?? throw Message.Fail("Funkce " + action + " třídy " + classNumber + " není registrována.");
            var c = (NrsCowley)Activator.CreateInstance(Repository.ResolveType(f.Type), true);
            c.ClassNumber = classNumber;
            c.FolderNumber = folderNumber;
            c.Action = f.Action;
            c.Params = new Datastore("params");
            var p = (f.Parameters ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int i = 0; i + 1 < p.Length; i += 2)
            {
                c.Params.Columns.Add(p[i], TypeOf(p[i + 1]));
                if (int.TryParse(p[i + 1], out int relationClass)) c._page.Relations[p[i]] = relationClass;
            }
            var attr = (NrsCowleyParamsAttribute)Attribute.GetCustomAttribute(c.GetType(), typeof(NrsCowleyParamsAttribute));
            for (int i = 0; attr != null && i + 2 < attr.Definition.Length; i += 3) c.Params.Columns.Add(attr.Definition[i], TypeOf(attr.Definition[i + 1]));
            c.Params.InsertRow();
            c.DataContainer.Datastores.Add(c.Params);
            foreach (IFunctionExtender ext in Repository.Extenders('F', f.Number)) ext.Register(c, new FunctionExtenderEventArgs());
            return c;
        }

        /// <summary>Type names of parameter and data store definitions ("name,type,…").</summary>
        public static Type TypeOf(string name) => name.ToLowerInvariant() switch
        {
            "int" or "int32" or "integer" => typeof(int),
            "decimal" or "numeric" => typeof(decimal),
            "datetime" or "date" => typeof(DateTime),
            _ when int.TryParse(name, out _) => typeof(int),   // a relation to the class of that number
            _ => typeof(string)
        };

        public void Initialize(Int32Array records, object caller)
        {
            RecordNumbers = new Int32Array(records);
            InnerCowley = caller is NrsCowley;
            if (caller is NrsCowley c) foreach (var a in c.DialogAnswers) DialogAnswers[a.Key] = a.Value;
        }

        public void Initialize(int record, object caller) => Initialize(new Int32Array { record }, caller);

        /// <summary>Runs without the parameter dialog.</summary>
        public void Run() => _Run(false);

        /// <summary>Runs with the parameter dialog: the user's answers fill the parameters.</summary>
        public void RunDialog() => _Run(true);

        void _Run(bool dialog)
        {
            IsClient = dialog;
            Init(new InitEventArgs());
            SetParams(new SetParamsEventArgs());
            if (dialog && !ParamsOK)
            {
                foreach (var a in DialogAnswers.Where(a => Params.Columns.Contains(a.Key)))
                {
                    Params.SetItem(0, a.Key, a.Value == "" ? null : (object)a.Value);
                    _CheckDialogValue(a.Key);
                }
                ParamsOK = true;
            }
            CheckParams(new CheckParamsEventArgs());
            // a function whose type has no public method of its action does nothing more than its events
            var m = GetType().GetMethod(Action, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, Type.EmptyTypes);
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            var done = new DoneEventArgs();
            Done(done);
            DoneEvent?.Invoke(this, done);
        }

        protected virtual void Init(InitEventArgs e) { }
        protected virtual void SetParams(SetParamsEventArgs e) { }
        protected virtual void CheckParams(CheckParamsEventArgs e) { }
        protected virtual void Done(DoneEventArgs e) { }
        protected virtual void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e) { }
        /// <summary>The page the function was started from.</summary>
        public string ParentPageID { get; set; }
        protected virtual void RelationData(RelationDataEventArgs e) { }
        /// <summary>The parameter dialog's settings: Visible false skips it.</summary>
        protected virtual void InitParams(InitParamsEventArgs e) { }
        /// <summary>The function has a stored set of implicit parameters.</summary>
        public bool HasImplicitParams => false;
        protected virtual void RelationFill(RelationFillEventArgs e) { }

        public void Dispose() { }
    }

    /// <summary>Class number a record class or function is for.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ForDataTypeAttribute : Attribute
    {
        public ForDataTypeAttribute() { }
        public ForDataTypeAttribute(int classNumber) { ClassNumber = classNumber; }
        public int ClassNumber { get; }
        public string Assignments { get; set; }
        public string Description { get; set; }
    }

    public enum InstanceEvents { WindowParams }
    public enum NrsCowleyOptions { MustHaveAssignmentToDatastore, MustHaveDataDefinition }
    public enum NrsCowleyContextOptions { SingleRecord, MultipleRecord }
    public enum OpenMode { ModalFixed }

    /// <summary>Type names of parameter definitions.</summary>
    public static class DataType
    {
        public const string String = "string";
    }

    /// <summary>The function's parameters: triples of name, type and a flag.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NrsCowleyParamsAttribute : Attribute
    {
        public NrsCowleyParamsAttribute(string[] definition) { Definition = definition; }
        public string[] Definition { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NrsCowleyOptionAttribute : Attribute { public NrsCowleyOptionAttribute(NrsCowleyOptions option, bool value) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NrsCowleyContextAttribute : Attribute { public NrsCowleyContextAttribute(NrsCowleyContextOptions option, bool value) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class ForRecordTableAttribute : Attribute { public ForRecordTableAttribute(int classNumber) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class NrsDynamicPageFormAttribute : Attribute { public NrsDynamicPageFormAttribute(OpenMode mode) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class NrofClassTreeAttribute : Attribute { public NrofClassTreeAttribute(int tree, int folder, bool a, bool b, int level) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NrsInstanceEventsAttribute : Attribute
    {
        public NrsInstanceEventsAttribute(InstanceEvents events, bool enabled) { }
    }

    /// <summary>Text helpers.</summary>
    public static partial class cString
    {
        /// <summary>The text without Czech diacritics.</summary>
        public static string CutCSWin(string text) =>
            new string(text.Normalize(System.Text.NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray());
    }
}
