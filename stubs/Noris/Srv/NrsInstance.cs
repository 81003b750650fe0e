// Stand-in of the ERP platform (Helios Green / Noris), not the real one: the record class
// instance with its life cycle (Reset, Retrieve, Update, Delete, Duplicate) and its events.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Srv
{
    public class ResetEventArgs : EventArgs { }
    public class RetrieveEventArgs : EventArgs { }
    public class UpdateEventArgs : EventArgs { public UserData UserData { get; } = new UserData(); }
    public class FormDataChangedEventArgs : EventArgs { }
    public class RelationNewEventArgs : EventArgs { public object SourceDataHandler { get; internal set; } }
    public enum TransformInstanceMode { CopyAll }

    /// <summary>What TransformInstance copies: all columns the two records have in common but the excepted.</summary>
    public class TransformInstanceParams
    {
        public TransformInstanceParams(TransformInstanceMode mode, StringArray except, object a, object b, object c) { Except = except ?? new StringArray(); }
        internal StringArray Except { get; }
    }

    /// <summary>Checks of a record in its own SQL session.</summary>
    public class SqlSelectObject
    {
        public int GetInt32(string sql, int def) => SqlSelect.GetInt32(sql, def);
    }
    public class InitializeEventArgs : EventArgs { }
    public class OnClosingEventArgs : EventArgs { }
    public delegate void OnClosingEventHandler(object sender, OnClosingEventArgs e);
    public class DeleteEventArgs : EventArgs { public UserData UserData { get; } = new UserData(); }
    public class DuplicateEventArgs : EventArgs { public int SourceRecordNumber { get; internal set; } }
    public enum ResetEntryType { InsertRow }
    public class ResetEntryEventArgs : EventArgs { public ResetEntryType Type { get; internal set; } public int ActualRow { get; internal set; } }
    public class DeleteEntryEventArgs : EventArgs { public int ActualRow { get; internal set; } }
    public class RegisterItemChangeEventArgs : EventArgs
    {
        internal readonly List<string> Names = new();
        public void AddItemNames(StringArray names) => Names.AddRange(names);
        public void AddItemName(string name) => Names.Add(name);
    }

    /// <summary>Configuration items of an instance's folder (the class's configuration table, lcs.konfigurace_trid).</summary>
    public class InstanceConfiguration
    {
        readonly int _class, _folder;
        internal InstanceConfiguration(int classNumber, int folderNumber) { _class = classNumber; _folder = folderNumber; }

        public T GetItem<T>(string key) => GetItem<T>(key, default);
        public T GetItem<T>(string key, T def)
        {
            string table = SqlSelect.GetString("select tabulka from lcs.konfigurace_trid where cislo_tridy=" + _class);
            if (table == null || !Db.Columns(table).Any(c => c.Name == key)) return def;
            var v = SqlSelect.GetValue<object>("select " + key + " from lcs." + table + " where cislo_poradace=" + _folder);
            return v == null ? def : SqlSelect.Convert<T>(v);
        }
    }
    public enum OpenForType { Edit, Delete }

    /// <summary>Values handed between events.</summary>
    public class UserData : Dictionary<string, object>
    {
        public int GetInt32(string key, int def) => TryGetValue(key, out var v) && v != null ? Convert.ToInt32(v) : def;
        public object Get(string key, object def) => TryGetValue(key, out var v) ? v : def;
        public bool GetBoolean(string key, bool def) => TryGetValue(key, out var v) && v != null ? Convert.ToBoolean(v) : def;
    }

    public enum RelationSide { SubjektLeft, Left, Right, Detail, Side1, Side2, Child = 7, Plus, Minus, A, B, CommonExtended, CommonReverse }

    /// <summary>Dynamic relations of the master record, written on Update (lcs.vztahysubjektu).</summary>
    public class InstanceRelations
    {
        internal readonly List<(int Relation, int Record, RelationSide Side)> Added = new();
        internal readonly List<(int Relation, RelationSide Side)> Deleted = new();
        public void AddRelation(int relationNumber, int recordNumber, RelationSide side) => Added.Add((relationNumber, recordNumber, side));
        public void DeleteRelations(int relationNumber, RelationSide side) => Deleted.Add((relationNumber, side));
        /// <summary>The instance stands left: the Subjekt…, A/B and Common… sides name the instance's own side, the others the related record's side (as in SqlSelect.GetRecordsForRelation).</summary>
        internal static bool InstanceLeft(RelationSide side) => side is RelationSide.SubjektLeft or RelationSide.A or RelationSide.CommonExtended
            or RelationSide.Right or RelationSide.Side2 or RelationSide.Plus;
        public RelationsForm Form { get; } = new RelationsForm();

        /// <summary>The form's tab of the record's dynamic relations.</summary>
        public class RelationsForm
        {
            public void ColumnDynamicRelationProtect(int relationNumber, RelationSide side, bool protect) { }
        }
    }

    /// <summary>Relations of the entries to subjects, written on Update (lcs.objektsubjekt).</summary>
    public class EntriesRelations
    {
        internal readonly List<(int Relation, int Record, int Row)> Added = new();
        internal Datastore Entries;
        public void AddRelation(int relationNumber, int recordNumber, int entryRow) => Added.Add((relationNumber, recordNumber, entryRow));

        /// <summary>The records the entry is related to (0 when none).</summary>
        public void GetRelations(int relationNumber, int entryRow, ref Int32Array records)
        {
            SqlSelect.GetInt32Array("select cislo_subjektu from lcs.objektsubjekt where cislo_vztahu=" + relationNumber + " and cislo_objektu=" + Entries.GetItemInt32(entryRow, "cislo_objektu", 0), out records);
            records.AddRange(Added.Where(a => a.Relation == relationNumber && a.Row == entryRow).Select(a => a.Record));
            if (records.Count == 0) records.Add(0);
        }
    }

    public interface IEnableClassExtenders { }
    public class NrsClassExtenderEventArgs : EventArgs { }

    /// <summary>A class extender: registered for a class in db/ (lcs.rozsireni, 'T'), it gets every new instance of the class.</summary>
    public interface INrsClassExtender
    {
        void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e);
    }

    public interface INrsInstance : IDisposable
    {
        InstanceRelations MasterRelations { get; }
        EntriesRelations EntriesRelations { get; }
        int NewEntry();
        int ClassNumber { get; }
        int FolderNumber { get; }
        int RecordNumber { get; }
        Datastore Master { get; }
        DataContainer DataContainer { get; }
        Datastore Entries { get; }
        InstanceConfiguration Configuration { get; }
        string Name { get; set; }
        string Reference { get; set; }
        void Retrieve(int recordNumber);
        void Reset();
        void Duplicate(int recordNumber);
        void TransformInstance(INrsInstance target, TransformInstanceParams parameters);
        void Update();
    }

    public class NrsInstance : FormPageDP, INrsInstance, IEnableClassExtenders
    {
        public event EventHandler<RelationChangedEventArgs> RelationChangedAfterEvent;
        public event EventHandler<UpdateEventArgs> UpdateAfterEvent;
        internal override void AfterRelationChanged(RelationChangedEventArgs e) => RelationChangedAfterEvent?.Invoke(this, e);

        public int ClassNumber { get; internal set; }
        public int FolderNumber { get; internal set; }
        public int RecordNumber { get; internal set; }
        public bool IsNew { get; private set; }
        public Datastore Master => DataContainer.Master;
        public Datastore Entries => DataContainer.Entries;
        public InstanceRelations MasterRelations { get; private set; } = new InstanceRelations();
        public EntriesRelations EntriesRelations { get; private set; } = new EntriesRelations();
        /// <summary>The form shows the record read-only.</summary>
        public bool FormProtected { get; internal set; }
        /// <summary>The instance is shown in a form.</summary>
        public bool IsForm { get; internal set; }
        public OpenForType OpenFor { get; internal set; }
        /// <summary>A user works with the instance in a form.</summary>
        public bool Interactive => IsForm;
        public InstanceConfiguration Configuration => new InstanceConfiguration(ClassNumber, FolderNumber);
        /// <summary>The record has changes not yet saved.</summary>
        public bool HasChanges => IsNew || Master.HasChanges() || (Entries != null && Entries.HasChanges());
        public event OnClosingEventHandler OnClosingEvent;

        internal ClassInfo Info;
        internal int OpenRecord;

        /// <summary>Creates the type registered for the class (a plain NrsInstance where none is).</summary>
        public static NrsInstance GetInstance(int classNumber) => GetInstance(classNumber, Repository.FirstFolder(classNumber));

        public static NrsInstance GetInstance(int classNumber, int folderNumber)
        {
            var info = Repository.Class(classNumber) ?? throw Message.Fail("Třída " + classNumber + " není registrována.");
            var type = Repository.ResolveType(info.InstanceType) ?? typeof(NrsInstance);
            var inst = (NrsInstance)Activator.CreateInstance(type, true);
            inst.ClassNumber = classNumber;
            inst.FolderNumber = folderNumber;
            inst.Info = info;
            inst._Empty();
            foreach (INrsClassExtender ext in Repository.Extenders('T', classNumber)) ext.Register(inst, new NrsClassExtenderEventArgs());
            inst.Initialize(new InitializeEventArgs());
            return inst;
        }

        /// <summary>Deletes a record of the class through its instance.</summary>
        public static void Delete(int classNumber, int recordNumber)
        {
            var inst = GetInstance(classNumber);
            inst.OpenFor = OpenForType.Delete;
            inst.Retrieve(recordNumber);
            inst.Delete();
        }

        /// <summary>A subject's name; a nonsubject's column "nazev".</summary>
        public string Name
        {
            get => Master.Columns.Contains(_NameColumn) && Master.Rows.Count > 0 ? Master.GetItemString(0, _NameColumn, "") : "";
            set => Master.SetItem(0, _NameColumn, value);
        }

        /// <summary>A subject's reference; a nonsubject's column "reference".</summary>
        public string Reference
        {
            get => Master.Columns.Contains(_ReferenceColumn) && Master.Rows.Count > 0 ? Master.GetItemString(0, _ReferenceColumn, "") : "";
            set => Master.SetItem(0, _ReferenceColumn, value);
        }

        string _NameColumn => Info.Subject ? "nazev_subjektu" : "nazev";
        string _ReferenceColumn => Info.Subject ? "reference_subjektu" : "reference";

        string _Key => Info.Subject ? "cislo_subjektu" : "cislo_nonsubjektu";
        static readonly string[] _SubjectColumns = { "cislo_subjektu", "cislo_poradace", "reference_subjektu", "nazev_subjektu" };

        /// <summary>Empties the master (and the entries): the same datastores, so that their forms keep their handlers.</summary>
        void _Empty()
        {
            if (DataContainer.Master == null)
            {
                var ds = new Datastore("MasterTable") { Owner = this, DataContainer = DataContainer };
                if (Info.Table != null)
                    foreach (var c in Db.Columns(Info.Table)) ds.Columns.Add(c.Name, c.Type);
                if (Info.Subject)
                    foreach (var c in _SubjectColumns.Where(c => !ds.Columns.Contains(c))) ds.Columns.Add(c, c.StartsWith("cislo") ? typeof(int) : typeof(string));
                _FormColumns(ds);
                DataContainer.Master = ds;
                DataContainer.Datastores.Add(ds);
                if (Info.EntriesTable != null)
                {
                    var en = new Datastore("EntriesTable") { Owner = this, DataContainer = DataContainer };
                    foreach (var c in Db.Columns(Info.EntriesTable)) en.Columns.Add(c.Name, c.Type);
                    _FormColumns(en);
                    DataContainer.Entries = en;
                    DataContainer.Datastores.Add(en);
                }
            }
            foreach (var ds in DataContainer.Datastores)
            {
                ds.Rows.Clear();
                ds.Deleted.Clear();
                ds.AcceptChanges();
                ds.Form.ClearState();
            }
            MasterRelations = new InstanceRelations();
            EntriesRelations = new EntriesRelations { Entries = DataContainer.Entries };
        }

        /// <summary>The class form's own columns of the datastore (lcs.formulare, template "trida N"), not saved.</summary>
        void _FormColumns(Datastore ds)
        {
            foreach (System.Data.DataRow r in Db.Query("select sloupce from lcs.formulare where sablona='trida " + ClassNumber + "' and datastore=" + Format.ToSql(ds.TableName)).Rows)
            {
                var p = ((string)r[0]).Split(',');
                for (int i = 0; i + 1 < p.Length; i += 2)
                {
                    var type = p[i + 1].Split('=');
                    var c = ds.Columns.Add(p[i], NrsCowley.TypeOf(type[0]));
                    if (type.Length > 1) c.DefaultValue = type[1] == "today" ? DateTime.Today : type[1];
                }
            }
        }

        IEnumerable<string> _OwnColumns() => Info.Table == null ? Enumerable.Empty<string>() : Db.Columns(Info.Table).Select(c => c.Name).Where(c => c != _Key);

        #region Life cycle
        public void Reset()
        {
            IsNew = true;
            RecordNumber = 0;
            FormProtected = false;
            _Empty();
            Master.InsertRow();
            if (Info.Table != null)
                foreach (var c in Db.Columns(Info.Table).Where(c => c.Default != null)) Master.SetItem(0, c.Name, c.Default);
            if (Info.Subject) Master.SetItem(0, "cislo_poradace", FolderNumber);
            ResetAfter(new ResetEventArgs());
        }

        /// <summary>Reads the current record again.</summary>
        public void Retrieve() => Retrieve(RecordNumber);

        public void Retrieve(int recordNumber)
        {
            _Empty();
            string own = string.Concat(_OwnColumns().Where(c => !Info.Subject || !_SubjectColumns.Contains(c)).Select(c => ",t.\"" + c + "\""));
            string sql = !Info.Subject
                ? "select t.cislo_nonsubjektu" + own + " from lcs." + Info.Table + " t where t.cislo_nonsubjektu=" + recordNumber
                : "select s.cislo_subjektu,s.cislo_poradace,s.reference_subjektu,s.nazev_subjektu" + own + " from lcs.subjekty s"
                  + (Info.Table == null ? "" : " left join lcs." + Info.Table + " t on t.cislo_subjektu=s.cislo_subjektu") + " where s.cislo_subjektu=" + recordNumber + " and s.cislo_tridy=" + ClassNumber;
            var ds = Master;
            var t = Db.Query(sql);
            ds.Rows.Clear();
            if (t.Rows.Count == 0) Message.Error("Záznam %0 třídy %1 neexistuje.", recordNumber, ClassNumber);
            ds.Rows.Add(ds.NewRow());
            foreach (DataColumn c in t.Columns) ds.SetItem(0, c.ColumnName, t.Rows[0][c]);
            ds.AcceptChanges();
            if (Entries != null)
            {
                Db.Query("select * from lcs." + Info.EntriesTable + " where " + _Key + "=" + recordNumber + " order by cislo_objektu", null, Entries);
            }
            IsNew = false;
            FormProtected = false;
            RecordNumber = recordNumber;
            if (Info.Subject) FolderNumber = Master.GetItemInt32(0, "cislo_poradace", FolderNumber);
            RetrieveAfter(new RetrieveEventArgs());
        }

        /// <summary>A new entry row; returns its index.</summary>
        public int NewEntry()
        {
            int row = Entries.InsertRow();
            ResetEntryAfter(new ResetEntryEventArgs { Type = ResetEntryType.InsertRow, ActualRow = row });
            return row;
        }

        /// <summary>Removes an entry row.</summary>
        public void DeleteEntry(int row)
        {
            Entries.DeleteRow(row);
            DeleteEntryAfter(new DeleteEntryEventArgs { ActualRow = row });
        }

        public void Update()
        {
            var ea = new UpdateEventArgs();
            DbTransaction.Current.Begin();
            try
            {
                CheckBeforeUpdate(ea);
                UpdateBefore(ea);
                _Write();
                UpdateAfter(ea);
                UpdateAfterEvent?.Invoke(this, ea);
                DbTransaction.Current.SetComplete();
            }
            finally { DbTransaction.Current.End(); }
            UpdateAfterAccept(ea);
        }

        void _Write()
        {
            if (Info.Subject && IsNew && string.IsNullOrEmpty(Reference)) Reference = GenerateReference();
            if (Info.Subject)
            {
                var s = new Dictionary<string, object> { ["@p"] = FolderNumber, ["@r"] = Master.GetItem(0, "reference_subjektu"), ["@n"] = Master.GetItem(0, "nazev_subjektu"), ["@k"] = RecordNumber };
                if (IsNew)
                {
                    Db.Execute("insert into lcs.subjekty (cislo_poradace, reference_subjektu, nazev_subjektu, cislo_tridy) values (@p,@r,@n," + ClassNumber + ")", s);
                    RecordNumber = (int)Db.LastInsertId();
                }
                else Db.Execute("update lcs.subjekty set cislo_poradace=@p, reference_subjektu=@r, nazev_subjektu=@n where cislo_subjektu=@k", s);
            }
            if (Info.Table != null)
            {
                var own = _OwnColumns().ToList();
                var args = own.ToDictionary(c => "@" + c, c => Master.GetItem(0, c));
                if (IsNew && Info.Subject) { own.Insert(0, _Key); args["@" + _Key] = RecordNumber; }
                if (IsNew)
                {
                    Db.Execute("insert into lcs." + Info.Table + " (" + string.Join(",", own.Select(c => "\"" + c + "\"")) + ") values (" + string.Join(",", own.Select(c => "@" + c)) + ")", args);
                    if (!Info.Subject) RecordNumber = (int)Db.LastInsertId();
                }
                else if (own.Count > 0)
                    Db.Execute("update lcs." + Info.Table + " set " + string.Join(",", own.Select(c => "\"" + c + "\"=@" + c)) + " where " + _Key + "=" + RecordNumber, args);
            }
            Master.SetItem(0, _Key, RecordNumber);
            if (Entries != null) _WriteEntries();
            foreach (var r in MasterRelations.Deleted)
                Db.Execute("delete from lcs.vztahysubjektu where cislo_vztahu=" + r.Relation + " and " + (InstanceRelations.InstanceLeft(r.Side) ? "cislo_subjektu" : "cislo_vztaz_subjektu") + "=" + RecordNumber);
            foreach (var r in MasterRelations.Added)
            {
                bool left = InstanceRelations.InstanceLeft(r.Side);
                string pair = r.Relation + "," + (left ? RecordNumber : r.Record) + "," + (left ? r.Record : RecordNumber);
                Db.Execute("insert into lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) select " + pair
                    + " where not exists (select 1 from lcs.vztahysubjektu where (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) = (" + pair + "))");
            }
            MasterRelations.Added.Clear();
            MasterRelations.Deleted.Clear();
            Message.Output?.WriteLine("Zapsán záznam " + RecordNumber + " třídy " + ClassNumber + (Info.Table == null ? "" : " (lcs." + Info.Table + ")") + ".");
            IsNew = false;
            Master.AcceptChanges();
        }

        void _WriteEntries()
        {
            var cols = Db.Columns(Info.EntriesTable).Select(c => c.Name).Where(c => c != "cislo_objektu").ToList();
            var kept = new List<int>();
            for (int i = 0; i < Entries.Rows.Count; i++)
            {
                if (Entries.Rows[i].RowState == DataRowState.Deleted) continue;
                Entries.SetItem(i, _Key, RecordNumber);
                var args = cols.ToDictionary(c => "@" + c, c => Entries.GetItem(i, c));
                int obj = Entries.GetItemInt32(i, "cislo_objektu", 0);
                if (obj == 0)
                {
                    Db.Execute("insert into lcs." + Info.EntriesTable + " (" + string.Join(",", cols.Select(c => "\"" + c + "\"")) + ") values (" + string.Join(",", cols.Select(c => "@" + c)) + ")", args);
                    obj = (int)Db.LastInsertId();
                    Entries.SetItem(i, "cislo_objektu", obj);
                }
                else Db.Execute("update lcs." + Info.EntriesTable + " set " + string.Join(",", cols.Select(c => "\"" + c + "\"=@" + c)) + " where cislo_objektu=" + obj, args);
                kept.Add(obj);
            }
            Db.Execute("delete from lcs." + Info.EntriesTable + " where " + _Key + "=" + RecordNumber + (kept.Count > 0 ? " and cislo_objektu not in (" + Format.ToSql(kept) + ")" : ""));
            Entries.Deleted.Clear();
            foreach (var r in EntriesRelations.Added)
                Db.Execute("insert into lcs.objektsubjekt (cislo_vztahu, cislo_dokladu, cislo_objektu, cislo_subjektu) values (" + r.Relation + "," + RecordNumber + "," + Entries.GetItemInt32(r.Row, "cislo_objektu", 0) + "," + r.Record + ")");
            EntriesRelations.Added.Clear();
            Entries.AcceptChanges();
        }

        public void Delete()
        {
            var ea = new DeleteEventArgs();
            DbTransaction.Current.Begin();
            try
            {
                CheckBeforeDelete(ea);
                DeleteBefore(ea);
                if (Info.Table != null) Db.Execute("delete from lcs." + Info.Table + " where " + _Key + "=" + RecordNumber);
                if (Info.EntriesTable != null) Db.Execute("delete from lcs." + Info.EntriesTable + " where " + _Key + "=" + RecordNumber);
                if (Info.Subject)
                {
                    Db.Execute("delete from lcs.subjekty where cislo_subjektu=" + RecordNumber);
                    Db.Execute("delete from lcs.vztahysubjektu where cislo_subjektu=" + RecordNumber + " or cislo_vztaz_subjektu=" + RecordNumber);
                }
                DeleteAfter(ea);
                DbTransaction.Current.SetComplete();
            }
            finally { DbTransaction.Current.End(); }
            Message.Output?.WriteLine("Smazán záznam " + RecordNumber + " třídy " + ClassNumber + ".");
            RecordNumber = 0;
        }

        /// <summary>Copies the values of the columns this record and the target have in common (not keys, subject columns, excepted ones).</summary>
        public void TransformInstance(INrsInstance target) => TransformInstance(target, new TransformInstanceParams(TransformInstanceMode.CopyAll, null, null, null, null));

        public void TransformInstance(INrsInstance target, TransformInstanceParams parameters)
        {
            foreach (DataColumn c in Master.Columns)
                if (target.Master.Columns.Contains(c.ColumnName) && !c.ColumnName.StartsWith("cislo_") && !_SubjectColumns.Contains(c.ColumnName)
                    && !parameters.Except.Contains(c.ColumnName) && !Master.IsNull(0, c.ColumnName))
                    target.Master.SetItem(0, c.ColumnName, Master.GetItem(0, c.ColumnName));
        }

        /// <summary>A new record with the values of the source record.</summary>
        public void Duplicate(int sourceRecordNumber)
        {
            Retrieve(sourceRecordNumber);
            IsNew = true;
            RecordNumber = 0;
            Master.SetNull(0, _Key);
            if (Info.Subject) Master.SetNull(0, "reference_subjektu");
            if (Entries != null) for (int i = 0; i < Entries.Rows.Count; i++) Entries.SetNull(i, "cislo_objektu");
            DuplicateAfter(new DuplicateEventArgs { SourceRecordNumber = sourceRecordNumber });
        }

        public void Dispose() { }

        /// <summary>Opens the record form on the console client.</summary>
        public override void OpenDialog() => new Noris.Clients.PageForm(this).Open(OpenRecord);

        internal void Closing() => OnClosingEvent?.Invoke(this, new OnClosingEventArgs());
        #endregion

        /// <summary>The registered relation of a column: the master's "column", an entry's "entries table.column".</summary>
        internal override RelationInfo RegisteredRelation(Datastore ds, string column) =>
            Repository.Relation(ClassNumber, ds != null && ds == Entries ? Info.EntriesTable + "." + column : column);

        #region Overridable events
        protected virtual void Initialize(InitializeEventArgs e) { }
        protected virtual void ResetAfter(ResetEventArgs e) { }
        /// <summary>The reference of a new subject saved without one.</summary>
        protected virtual string GenerateReference() => null;
        /// <summary>Another record with the same reference (0 when none).</summary>
        protected virtual int CheckReference() => 0;
        /// <summary>Gives the record a new reference.</summary>
        protected void SetReference() => Reference = GenerateReference();
        protected virtual void FormDataChanged(FormDataChangedEventArgs e) { }
        internal void DataChanged() => FormDataChanged(new FormDataChangedEventArgs());
        protected virtual void RelationNewAfter(RelationNewEventArgs e) { }
        protected virtual void ResetEntryAfter(ResetEntryEventArgs e) { }
        protected virtual void DeleteEntryAfter(DeleteEntryEventArgs e) { }
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
        protected virtual void UpdateBefore(UpdateEventArgs ea) { }
        protected virtual void UpdateAfter(UpdateEventArgs ea) { }
        protected virtual void UpdateAfterAccept(UpdateEventArgs ea) { }
        protected virtual void CheckBeforeDelete(DeleteEventArgs e) { }
        protected virtual void DeleteBefore(DeleteEventArgs e) { }
        protected virtual void DeleteAfter(DeleteEventArgs e) { }
        protected virtual void DuplicateAfter(DuplicateEventArgs e) { }
        #endregion
    }

    /// <summary>The signed-in user (a setting of the start).</summary>
    public static class gCache
    {
        public static int UserNumber { get; set; }
        public static string UserName => SqlSelect.GetName(UserNumber);
        public static string PicSchemaPath => "/pic";
    }
}

namespace Noris.Srv
{
    /// <summary>A drop-down's items: code and text; Select adds the rows of an SQL (code, text).</summary>
    public class CodeTable
    {
        class ByText : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => Format.ToText(a) == Format.ToText(b);
            public int GetHashCode(object o) => (Format.ToText(o) ?? "").GetHashCode();
        }

        public Dictionary<object, string> Items { get; } = new Dictionary<object, string>(new ByText());
        public string Select { get; set; }
        public void AddCodeTableItem(string code, string text) => Items[code] = text;
        public void AddCodeTableItem(string code, string text, bool visible) => Items[code] = text;
        public void AddCodeTableItem(int code, string text) => Items[code] = text;
        public void AddCodeTableItem(int code, string text, bool visible) => Items[code] = text;
        public void AddCodeTableItem(decimal code, string text, bool visible) => Items[code] = text;
        public void AddCodeTableItems(StringArray codes, StringArray texts) { for (int i = 0; i < codes.Count; i++) Items[codes[i]] = texts[i]; }

        /// <summary>The items, those of Select included.</summary>
        public List<(string Code, string Text)> All()
        {
            if (Select != null)
                foreach (DataRow r in Db.Query(Select).Rows) Items[Format.ToText(r[0])] = Format.ToText(r[1]);
            return Items.Select(i => (Format.ToText(i.Key), i.Value)).ToList();
        }
    }
}

namespace Noris.UI
{
    public partial class DataForm
    {
        public class CodeTableEventArgs : EventArgs
        {
            public string ActualItem { get; set; }
            public Noris.Srv.Datastore ActualDS { get; set; }
            public int ActualRow { get; set; }
            public Noris.Srv.CodeTable CodeTable { get; set; } = new Noris.Srv.CodeTable();
        }
    }
}
