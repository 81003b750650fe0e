// Stand-in of the ERP platform (Helios Green / Noris), not the real one: the record class
// instance with its life cycle (Reset, Retrieve, Update, Delete, Duplicate) and its events.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using static Noris.UI.DataForm;

namespace Noris.Srv
{
    public class ResetEventArgs : EventArgs { }
    public class RetrieveEventArgs : EventArgs { }
    public class UpdateEventArgs : EventArgs { }
    public class DeleteEventArgs : EventArgs { }
    public class DuplicateEventArgs : EventArgs { public int SourceRecordNumber { get; internal set; } }
    public class ItemButtonClickedEventArgs : EventArgs { public string ActualItem { get; internal set; } }

    public class ItemChangedEventArgs : EventArgs
    {
        public string ActualItem { get; internal set; }
        public string NewValue { get; internal set; }
        public string OldValue { get; internal set; }
        public Datastore ActualDs { get; internal set; }
        public int ActualRow { get; internal set; }
    }

    /// <summary>A relation column and the class it points to.</summary>
    public class RelationData
    {
        public string RelationColumnName { get; internal set; }
        public int ClassNumber { get; internal set; }
    }

    public class RelationChangedEventArgs : EventArgs
    {
        public RelationData RelationData { get; internal set; }
        public int NewValue { get; internal set; }
        public int OldValue { get; internal set; }
        /// <summary>A record is being related (not removed).</summary>
        public bool InsertMode { get; internal set; }
        public string Name { get; internal set; }
        public string Reference { get; internal set; }
        public Datastore ActualDs { get; internal set; }
        public int ActualRow { get; internal set; }
    }

    /// <summary>Asks the instance which class a relation column points to.</summary>
    public class RelationDataEventArgs : EventArgs
    {
        public string RelationColumnName { get; internal set; }
        public int ClassNumber { get; set; }
    }

    /// <summary>A lookup of a relation column: its filter can be narrowed.</summary>
    public class RelationFillEventArgs : EventArgs
    {
        public RelationData RelationData { get; internal set; }
        public OpenModalData Omd { get; } = new OpenModalData();
    }

    public class OpenModalData
    {
        public BrowseData BrowseData { get; } = new BrowseData();
    }

    public class BrowseData
    {
        public BigFilter BigFilter { get; } = new BigFilter();
    }

    /// <summary>A filter: conditions in plain SQL over the class's table, joined by "and".</summary>
    public class BigFilter
    {
        public readonly List<string> Conditions = new List<string>();

        public void AddFilterAttribute(int relationNumber, string column, string op, object value) => Conditions.Add(column + " " + op + " " + Format.ToSql(value));
        public void AddFilterRelation(int relationNumber, int relation, string column, string op, object value) => Conditions.Add(column + " " + op + " " + Format.ToSql(value));

        public string Where => Conditions.Count == 0 ? "1=1" : string.Join(" and ", Conditions);
    }

    public enum RelationSide { SubjektLeft, SubjektRight }

    /// <summary>Dynamic relations of the master record, written on Update (lcs.vztahysubjektu).</summary>
    public class InstanceRelations
    {
        internal readonly List<(int Relation, int Record, RelationSide Side)> Added = new();
        public void AddRelation(int relationNumber, int recordNumber, RelationSide side) => Added.Add((relationNumber, recordNumber, side));
    }

    public class DataContainer
    {
        readonly NrsInstance _owner;
        internal DataContainer(NrsInstance owner) { _owner = owner; }

        public Datastore Master { get; internal set; }
        public Dictionary<string, Datastore> Datastores { get; } = new Dictionary<string, Datastore>();

        /// <summary>Sets an item as an edit does: ItemChangedBefore, the value, ItemChangedAfter.</summary>
        public void SetItem(Datastore ds, int row, string column, object value) => _owner.ChangeItem(ds, row, column, value);

        /// <summary>Sets a relation as an edit does: RelationChangedBefore, the value, RelationChangedAfter.</summary>
        public void SetRelation(Datastore ds, int row, string column, int recordNumber) => _owner.ChangeRelation(ds, row, column, recordNumber);
    }

    public class NrsInstance : IDisposable
    {
        public int ClassNumber { get; internal set; }
        public int FolderNumber { get; internal set; }
        public int RecordNumber { get; internal set; }
        public bool IsNew { get; private set; }
        public DataContainer DataContainer { get; }
        public Datastore Master => DataContainer.Master;
        public InstanceRelations MasterRelations { get; private set; } = new InstanceRelations();
        /// <summary>The form shows the record read-only.</summary>
        public bool FormProtected { get; internal set; }

        internal ClassInfo Info;

        public NrsInstance() { DataContainer = new DataContainer(this); }

        /// <summary>Creates the type registered for the class (a plain NrsInstance where none is).</summary>
        public static NrsInstance GetInstance(int classNumber) => GetInstance(classNumber, Repository.FirstFolder(classNumber));

        public static NrsInstance GetInstance(int classNumber, int folderNumber)
        {
            var info = Repository.Class(classNumber) ?? throw new NrsException("Třída " + classNumber + " není registrována.");
            var type = Repository.ResolveType(info.InstanceType) ?? typeof(NrsInstance);
            var inst = (NrsInstance)Activator.CreateInstance(type, true);
            inst.ClassNumber = classNumber;
            inst.FolderNumber = folderNumber;
            inst.Info = info;
            inst.DataContainer.Master = inst._EmptyMaster();
            return inst;
        }

        public string Name
        {
            get => Master.Columns.Contains("nazev_subjektu") && Master.Rows.Count > 0 ? Master.GetItemString(0, "nazev_subjektu", "") : "";
            set => Master.SetItem(0, "nazev_subjektu", value);
        }

        public string Reference
        {
            get => Master.Columns.Contains("reference_subjektu") && Master.Rows.Count > 0 ? Master.GetItemString(0, "reference_subjektu", "") : "";
            set => Master.SetItem(0, "reference_subjektu", value);
        }

        string _Key => Info.Subject ? "cislo_subjektu" : "cislo_nonsubjektu";

        Datastore _EmptyMaster()
        {
            var ds = new Datastore(Info.Table ?? "subjekty");
            if (Info.Subject)
                foreach (var c in new[] { ("cislo_subjektu", typeof(int)), ("cislo_poradace", typeof(int)), ("reference_subjektu", typeof(string)), ("nazev_subjektu", typeof(string)) })
                    ds.Columns.Add(c.Item1, c.Item2);
            if (Info.Table != null)
                foreach (var c in Db.Columns(Info.Table).Where(c => !ds.Columns.Contains(c.Name)))
                    ds.Columns.Add(c.Name, c.Type);
            return ds;
        }

        string _Select(int recordNumber)
        {
            var own = Master.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => !Info.Subject || !new[] { "cislo_poradace", "reference_subjektu", "nazev_subjektu", "cislo_subjektu" }.Contains(c));
            if (!Info.Subject) return "select " + string.Join(",", own) + " from lcs." + Info.Table + " where cislo_nonsubjektu=" + recordNumber;
            string cols = "s.cislo_subjektu,s.cislo_poradace,s.reference_subjektu,s.nazev_subjektu" + string.Concat(own.Select(c => ",t." + c));
            string join = Info.Table == null ? "" : " left join lcs." + Info.Table + " t on t.cislo_subjektu=s.cislo_subjektu";
            return "select " + cols + " from lcs.subjekty s" + join + " where s.cislo_subjektu=" + recordNumber;
        }

        #region Life cycle
        public void Reset()
        {
            IsNew = true;
            RecordNumber = 0;
            FormProtected = false;
            MasterRelations = new InstanceRelations();
            DataContainer.Master = _EmptyMaster();
            Master.InsertRow();
            if (Info.Subject) Master.SetItem(0, "cislo_poradace", FolderNumber);
            ResetAfter(new ResetEventArgs());
        }

        public void Retrieve(int recordNumber)
        {
            var ds = _EmptyMaster();
            Db.Query(_Select(recordNumber), null, ds);
            if (ds.Rows.Count == 0) Message.Error("Záznam %0 třídy %1 neexistuje.", recordNumber, ClassNumber);
            DataContainer.Master = ds;
            IsNew = false;
            FormProtected = false;
            RecordNumber = recordNumber;
            MasterRelations = new InstanceRelations();
            if (Info.Subject) FolderNumber = Master.GetItemInt32(0, "cislo_poradace", FolderNumber);
            RetrieveAfter(new RetrieveEventArgs());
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
                DbTransaction.Current.SetComplete();
            }
            finally { DbTransaction.Current.End(); }
            UpdateAfterAccept(ea);
        }

        void _Write()
        {
            var own = Master.Columns.Cast<DataColumn>().Select(c => c.ColumnName)
                .Where(c => c != _Key && !(Info.Subject && new[] { "cislo_poradace", "reference_subjektu", "nazev_subjektu" }.Contains(c))).ToList();
            var args = own.ToDictionary(c => "@" + c, c => Master.GetItem(0, c));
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
                if (IsNew && Info.Subject) { own.Insert(0, _Key); args["@" + _Key] = RecordNumber; }
                if (IsNew)
                {
                    Db.Execute("insert into lcs." + Info.Table + " (" + string.Join(",", own) + ") values (" + string.Join(",", own.Select(c => "@" + c)) + ")", args);
                    if (!Info.Subject) RecordNumber = (int)Db.LastInsertId();
                }
                else if (own.Count > 0)
                    Db.Execute("update lcs." + Info.Table + " set " + string.Join(",", own.Select(c => c + "=@" + c)) + " where " + _Key + "=" + RecordNumber, args);
            }
            Master.SetItem(0, _Key, RecordNumber);
            foreach (var r in MasterRelations.Added)
            {
                int left = r.Side == RelationSide.SubjektLeft ? RecordNumber : r.Record, right = r.Side == RelationSide.SubjektLeft ? r.Record : RecordNumber;
                Db.Execute("insert into lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values (" + r.Relation + "," + left + "," + right + ")");
            }
            MasterRelations.Added.Clear();
            Message.Output?.WriteLine("Zapsán záznam " + RecordNumber + " třídy " + ClassNumber + (Info.Table == null ? "" : " (lcs." + Info.Table + ")") + ".");
            IsNew = false;
            Master.AcceptChanges();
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
                if (Info.Subject)
                {
                    Db.Execute("delete from lcs.subjekty where cislo_subjektu=" + RecordNumber);
                    Db.Execute("delete from lcs.vztahysubjektu where cislo_subjektu=" + RecordNumber + " or cislo_vztaz_subjektu=" + RecordNumber);
                }
                DeleteAfter(ea);
                DbTransaction.Current.SetComplete();
            }
            finally { DbTransaction.Current.End(); }
            RecordNumber = 0;
        }

        /// <summary>A new record with the values of the source record.</summary>
        public void Duplicate(int sourceRecordNumber)
        {
            Retrieve(sourceRecordNumber);
            IsNew = true;
            RecordNumber = 0;
            Master.SetNull(0, _Key);
            if (Info.Subject) Master.SetNull(0, "reference_subjektu");
            DuplicateAfter(new DuplicateEventArgs { SourceRecordNumber = sourceRecordNumber });
        }

        public void Dispose() { }
        #endregion

        #region Edits (DataContainer and the form)
        internal void ChangeItem(Datastore ds, int row, string column, object value)
        {
            var e = new ItemChangedEventArgs { ActualItem = column, NewValue = Format.ToText(value) ?? "", OldValue = Format.ToText(ds.GetItem(row, column)) ?? "", ActualDs = ds, ActualRow = row };
            ItemChangedBefore(e);
            ds.SetItem(row, column, value);
            ItemChangedAfter(e);
        }

        /// <summary>The class a relation column points to: the registration, else the instance's RelationData.</summary>
        internal int RelationClass(string column)
        {
            var e = new RelationDataEventArgs { RelationColumnName = column, ClassNumber = Repository.Relation(ClassNumber, column)?.ToClass ?? 0 };
            RelationData(e);
            return e.ClassNumber;
        }

        internal void ChangeRelation(Datastore ds, int row, string column, int recordNumber)
        {
            int cls = RelationClass(column);
            var e = new RelationChangedEventArgs
            {
                RelationData = new RelationData { RelationColumnName = column, ClassNumber = cls },
                NewValue = recordNumber, OldValue = ds.GetItemInt32(row, column, 0), InsertMode = recordNumber != 0,
                Name = recordNumber == 0 ? null : SqlSelect.GetName(recordNumber, cls),
                Reference = recordNumber == 0 ? null : SqlSelect.GetReference(recordNumber),
                ActualDs = ds, ActualRow = row
            };
            RelationChangedBefore(e);
            ds.SetItem(row, column, recordNumber == 0 ? null : recordNumber);
            RelationChangedAfter(e);
        }

        internal void ClickButton(string item) => ItemButtonClicked(new ItemButtonClickedEventArgs { ActualItem = item });

        internal CodeTable GetCodeTable(object form, string item)
        {
            var e = new CodeTableEventArgs { ActualItem = item };
            FormCodeTable(form, e);
            return e.CodeTable;
        }

        /// <summary>The lookup of a relation column: the filter the instance sets on it.</summary>
        internal BigFilter GetRelationFilter(string column)
        {
            var e = new RelationFillEventArgs { RelationData = new RelationData { RelationColumnName = column, ClassNumber = RelationClass(column) } };
            RelationFill(e);
            return e.Omd.BrowseData.BigFilter;
        }
        #endregion

        #region Overridable events
        protected virtual void ResetAfter(ResetEventArgs e) { }
        protected virtual void RetrieveAfter(RetrieveEventArgs e) { }
        protected virtual void CheckBeforeUpdate(UpdateEventArgs ea) { }
        protected virtual void UpdateBefore(UpdateEventArgs ea) { }
        protected virtual void UpdateAfter(UpdateEventArgs ea) { }
        protected virtual void UpdateAfterAccept(UpdateEventArgs ea) { }
        protected virtual void CheckBeforeDelete(DeleteEventArgs e) { }
        protected virtual void DeleteBefore(DeleteEventArgs e) { }
        protected virtual void DeleteAfter(DeleteEventArgs e) { }
        protected virtual void DuplicateAfter(DuplicateEventArgs e) { }
        protected virtual void ItemChangedBefore(ItemChangedEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }
        protected virtual void RelationChangedBefore(RelationChangedEventArgs e) { }
        protected virtual void RelationChangedAfter(RelationChangedEventArgs e) { }
        protected virtual void RelationData(RelationDataEventArgs e) { }
        protected virtual void RelationFill(RelationFillEventArgs e) { }
        protected virtual void ItemButtonClicked(ItemButtonClickedEventArgs e) { }
        protected virtual void FormCodeTable(object dataForm, CodeTableEventArgs e) { }
        #endregion
    }

    /// <summary>The signed-in user (a setting of the start).</summary>
    public static class gCache
    {
        public static int UserNumber { get; set; }
        public static string UserName => SqlSelect.GetName(UserNumber);
    }
}

namespace Noris.UI
{
    public class DataForm
    {
        public class CodeTable
        {
            public readonly List<(string Code, string Text)> Items = new();
            /// <summary>SQL whose first column is the code and the second the text.</summary>
            public string Select { get; set; }
            public void AddCodeTableItem(string code, string text, bool visible) => Items.Add((code, text));

            /// <summary>The items, those of Select included.</summary>
            public List<(string Code, string Text)> All() => Select == null ? Items
                : Items.Concat(Noris.Srv.Db.Query(Select).Rows.Cast<System.Data.DataRow>().Select(r => (Convert.ToString(r[0], CultureInfo.InvariantCulture), Convert.ToString(r[1], CultureInfo.InvariantCulture)))).ToList();
        }

        public class CodeTableEventArgs : EventArgs
        {
            public string ActualItem { get; internal set; }
            public CodeTable CodeTable { get; set; } = new CodeTable();
        }
    }
}
