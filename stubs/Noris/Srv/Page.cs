// Stand-in of the ERP platform (Helios Green / Noris), not the real one: dynamic pages (dialogs and
// record forms), their data container, events and menus. The console client (Noris.Clients.PageForm)
// shows them and takes the user's commands.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Noris.UI.DataForm;

namespace Noris.Srv
{
    public class ItemButtonClickedEventArgs : EventArgs { public string ActualItem { get; internal set; } }
    public class InitDynamicPageEventArgs : EventArgs { public bool OnCloseQuery { get; set; } }
    public class ExecuteMenuActionEventArgs : EventArgs { public string Action { get; internal set; } }
    public enum RelationActionType { Assign }

    /// <summary>An event of a page's data: where it happened and whether the user did it in the client.</summary>
    public class DataContainerEventArgs : EventArgs
    {
        public Datastore ActualDs { get; internal set; }
        public int ActualRow { get; internal set; }
        public string ActualItem { get; internal set; }
        /// <summary>The user made the change in the client (not the code).</summary>
        public bool IsCalledFromClient { get; internal set; }
        public object NewDbValue { get; set; } = DBNull.Value;
        public RelationData RelationData { get; internal set; }
        public OpenModalData Omd { get; } = new OpenModalData();
    }

    public class ItemChangedEventArgs : DataContainerEventArgs
    {
        public string NewValue { get; internal set; }
        public string OldValue { get; internal set; }
    }

    public class ItemDoubleClickedEventArgs : DataContainerEventArgs { }

    /// <summary>A relation column and the class it points to.</summary>
    public class RelationData
    {
        public string RelationColumnName { get; internal set; }
        public int ClassNumber { get; internal set; }
        public int RelationNumber { get; internal set; }
    }

    public class RelationChangedEventArgs : DataContainerEventArgs
    {
        public int NewValue { get; internal set; }
        public int OldValue { get; internal set; }
        /// <summary>A record is being related (not removed).</summary>
        public bool InsertMode { get; internal set; }
        public string Name { get; internal set; }
        public string Reference { get; internal set; }
    }

    /// <summary>Asks the page which class (and folder) a relation column points to.</summary>
    public class RelationDataEventArgs : DataContainerEventArgs
    {
        public string RelationColumnName { get; internal set; }
        public int ClassNumber { get; set; }
        public int FolderNumber { get; set; }
        public RelationActionType ActionType { get; internal set; }
    }

    /// <summary>A lookup of a relation column: its filter can be narrowed.</summary>
    public class RelationFillEventArgs : DataContainerEventArgs { }

    public class OpenModalData { public BrowseData BrowseData { get; } = new BrowseData(); }

    public class BrowseData
    {
        public BigFilter BigFilter { get; } = new BigFilter();
        public int TemplateNumber { get; set; }
        public int ClassNumber { get; set; }
    }


    /// <summary>The datastores of a page; edits through it fire the page's events.</summary>
    public class DataContainer
    {
        readonly NrsDynamicPage _owner;
        internal DataContainer(NrsDynamicPage owner) { _owner = owner; }

        public Datastore Master { get; internal set; }
        public DatastoreList Datastores { get; } = new DatastoreList();
        public Datastore Entries { get; internal set; }
        /// <summary>Messages of the page's functions.</summary>
        public MessageProxy Message { get; } = new MessageProxy();

        public class MessageProxy
        {
            public void Error(string textOrCode, params object[] args) => Noris.Srv.Message.Error(textOrCode, args);
        }

        /// <summary>Sets an item as an edit does: ItemChangedBefore, the value, ItemChangedAfter.</summary>
        public void SetItem(Datastore ds, int row, string column, object value) => _owner.ChangeItem(ds, row, column, value, false);

        /// <summary>Sets a relation as an edit does: RelationChangedBefore, the value, RelationChangedAfter.</summary>
        public void SetRelation(Datastore ds, int row, string column, int? recordNumber) => _owner.ChangeRelation(ds, row, column, recordNumber ?? 0, false);
    }

    public class DatastoreList : List<Datastore>
    {
        public Datastore this[string name] => this.FirstOrDefault(d => d.TableName == name) ?? throw Message.Fail("Datastore " + name + " neexistuje.");
    }

    /// <summary>A dialog page: its template (db/, lcs.formulare: "column,type[=default],…") gives the datastores.</summary>
    public class NrsDynamicPage : IDisposable
    {
        public DataContainer DataContainer { get; }
        string _template;
        /// <summary>The page's template: setting it creates the template's datastores.</summary>
        public string Template
        {
            get => _template;
            set { _template = value; LoadTemplate(); }
        }

        public NrsDynamicPage()
        {
            DataContainer = new DataContainer(this);
        }

        /// <summary>Creates the template's datastores (name and columns "name,type,…").</summary>
        internal void LoadTemplate()
        {
            if (Template == null) return;
            DataContainer.Datastores.Clear();
            foreach (DataRow r in Db.Query("select datastore, sloupce from lcs.formulare where sablona=" + Format.ToSql(Template) + " order by poradi").Rows)
            {
                var ds = new Datastore((string)r[0]);
                var p = (r[1] as string ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                for (int i = 0; i + 1 < p.Length; i += 2)
                {
                    var type = p[i + 1].Split('=');
                    var c = ds.Columns.Add(p[i], NrsCowley.TypeOf(type[0]));
                    if (type.Length > 1) c.DefaultValue = type[1];
                }
                ds.Owner = this;
                DataContainer.Datastores.Add(ds);
            }
        }

        /// <summary>Opens the page on the console client, modal: returns when the user closes it.</summary>
        public virtual void OpenDialog() => new Noris.Clients.PageForm(this).Open();

        #region Events fired by edits
        internal void ChangeItem(Datastore ds, int row, string column, object value, bool fromClient)
        {
            if (value is DBNull) value = null;
            var e = new ItemChangedEventArgs { ActualItem = column, NewValue = Format.ToText(value) ?? "", OldValue = Format.ToText(ds.GetItem(row, column)) ?? "", ActualDs = ds, ActualRow = row,
                IsCalledFromClient = fromClient, NewDbValue = value == null ? DBNull.Value : Db.ToColumn(value, ds.Columns[column].DataType) };
            ItemChangedBefore(e);
            value = e.NewDbValue;   // the event may change the value
            ds.SetItem(row, column, value);
            ItemChangedAfter(e);
        }

        /// <summary>The class a relation column of a datastore points to: the registration, else the page's RelationData.</summary>
        internal int RelationClass(Datastore ds, int row, string column, bool fromClient = false)
        {
            var e = new RelationDataEventArgs { RelationColumnName = column, ActualDs = ds, ActualRow = row, IsCalledFromClient = fromClient,
                ClassNumber = RegisteredRelation(ds, column)?.ToClass ?? 0 };
            RelationData(e);
            return e.ClassNumber;
        }

        internal virtual RelationInfo RegisteredRelation(Datastore ds, string column) => null;
        internal virtual void AfterRelationChanged(RelationChangedEventArgs e) { }

        internal void ChangeRelation(Datastore ds, int row, string column, int recordNumber, bool fromClient)
        {
            int cls = RelationClass(ds, row, column, fromClient);
            var e = new RelationChangedEventArgs
            {
                RelationData = new RelationData { RelationColumnName = column, ClassNumber = cls, RelationNumber = RegisteredRelation(ds, column)?.Number ?? 0 },
                IsCalledFromClient = fromClient, ActualItem = column,
                NewValue = recordNumber, OldValue = ds.GetItemInt32(row, column, 0), InsertMode = recordNumber != 0,
                Name = recordNumber == 0 ? null : SqlSelect.GetName(recordNumber, cls),
                Reference = recordNumber == 0 ? null : SqlSelect.GetReference(recordNumber, cls),
                ActualDs = ds, ActualRow = row
            };
            RelationChangedBefore(e);
            ds.SetItem(row, column, recordNumber == 0 ? null : recordNumber);
            RelationChangedAfter(e);
            AfterRelationChanged(e);
        }

        internal void Init() => InitDynamicPage(new InitDynamicPageEventArgs());
        internal void ClickButton(string item) => ItemButtonClicked(new ItemButtonClickedEventArgs { ActualItem = item });
        internal void DoubleClick(Datastore ds, int row, string item) => ItemDoubleClicked(new ItemDoubleClickedEventArgs { ActualItem = item, ActualDs = ds, ActualRow = row, IsCalledFromClient = true });
        internal void MenuAction(string action) => ExecuteMenuAction(new ExecuteMenuActionEventArgs { Action = action });
        internal void Menu(Noris.UI.Menu windowMenu) => SetMenuParams(windowMenu, new Noris.UI.Menu(), Noris.UI.Window.ActionType.Open);
        internal void Control(Noris.UI.NrsDynPageControl c) => SetControlParams(c);
        internal void PageRetrieveAfter() => RetrieveAfter(new RetrieveEventArgs());
        internal void PageUpdate() => CheckBeforeUpdate(new UpdateEventArgs());

        /// <summary>The item's drop-down: the page's code table, else the one the form was given (ApplyDDLB).</summary>
        internal CodeTable GetCodeTable(object form, Datastore ds, int row, string item)
        {
            var e = new CodeTableEventArgs { ActualItem = item, ActualDS = ds, ActualRow = row };
            FormCodeTable(form, e);
            return e.CodeTable.Items.Count > 0 || e.CodeTable.Select != null || !ds.Form.DropDowns.ContainsKey(item) ? e.CodeTable : ds.Form.DropDowns[item];
        }

        /// <summary>The lookup of a relation column: the class and the filter the page sets on it.</summary>
        internal BrowseData GetRelationFilter(Datastore ds, int row, string column)
        {
            var dynamic = int.TryParse(column, out int number) ? Repository.RelationByNumber(number) : null;   // a relation without a column, by its number
            int cls = dynamic?.ToClass ?? RelationClass(ds, row, column, true);
            var e = new RelationFillEventArgs { ActualDs = ds, ActualRow = row, ActualItem = column, IsCalledFromClient = true,
                RelationData = new RelationData { RelationColumnName = column, ClassNumber = cls, RelationNumber = dynamic?.Number ?? RegisteredRelation(ds, column)?.Number ?? 0 } };
            e.Omd.BrowseData.ClassNumber = cls;
            e.Omd.BrowseData.BigFilter.Reset(cls);
            RelationFill(e);
            return e.Omd.BrowseData;
        }
        #endregion

        #region Overridable events
        /// <summary>The function the page was opened by ("" when none).</summary>
        public string SenderAction { get; private set; } = "";
        public object Caller { get; private set; }
        /// <summary>The page's own form in the client.</summary>
        public Noris.UI.PageFormControl Form => _form ??= new Noris.UI.PageFormControl { Page = this };
        Noris.UI.PageFormControl _form;
        public string PageId { get; } = Guid.NewGuid().ToString("N");
        /// <summary>The page this one was opened from.</summary>
        public string ParentPageID { get; set; }
        /// <summary>The template of the page's master form.</summary>
        public string MasterTemplate { get; set; } = "";
        public void Open() => OpenDialog();
        /// <summary>The controls of the page: a data form per datastore ("MasterTable" is the first).</summary>
        public ControlList ChildControls => new ControlList { Page = this };

        public class ControlList
        {
            internal NrsDynamicPage Page;
            public T Get<T>(string name) where T : Noris.UI.NrsDynPageControl =>
                (T)(Noris.UI.NrsDynPageControl)(name == "MasterTable" ? Page.DataContainer.Datastores[0] : Page.DataContainer.Datastores[name]).Form;
        }
        internal bool CloseRequested;

        public void OpenDialog(object caller, string senderAction)
        {
            Caller = caller;
            SenderAction = senderAction ?? "";
            OpenDialog();
        }

        /// <summary>Closes the page (the client leaves it after the current command).</summary>
        public void Close() => CloseRequested = true;

        public void Dispose() { }

        public virtual void InitDynamicPage(InitDynamicPageEventArgs e) { }
        protected virtual void RetrieveAfter(RetrieveEventArgs e) { }
        protected virtual void CheckBeforeUpdate(UpdateEventArgs ea) { }
        public virtual string GetTitle() => Template;
        public virtual void SetControlParams(Noris.UI.NrsDynPageControl control) { }
        public virtual void SetMenuParams(Noris.UI.Menu windowMenu, Noris.UI.Menu popMenu, Noris.UI.Window.ActionType actionType) { }
        public virtual void ExecuteMenuAction(ExecuteMenuActionEventArgs e) { }
        protected virtual void ItemDoubleClicked(ItemDoubleClickedEventArgs e) { }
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

    /// <summary>A record's form as a page.</summary>
    public class FormPageDP : NrsDynamicPage
    {
        /// <summary>The record's instance (a new record for 0), ready to be opened as a form.</summary>
        public static FormPageDP GetFormPageDP(int classNumber, int folderNumber, int recordNumber, int mode)
        {
            var inst = NrsInstance.GetInstance(classNumber, folderNumber);
            inst.OpenRecord = recordNumber;
            return inst;
        }
    }
}

namespace Noris.UI
{
    public enum NrsFontColor { Black, Gray, Red, Blue }

    /// <summary>A control of a page's template (a data form for each datastore).</summary>
    public class NrsDynPageControl
    {
        public string ControlId { get; internal set; }
    }

    /// <summary>The page's form in the client: the console shows the data again on its next "show".</summary>
    public class PageFormControl
    {
        internal Noris.Srv.NrsDynamicPage Page;
        public void RefreshImmediate() { }

        /// <summary>Shows the calendar control's month (the date in the column) with its two groups of days.</summary>
        public void RefreshCalendar(string table, string column, int row, Noris.Srv.Int32Array group1, Noris.Srv.Int32Array group2, string pageId = null)
        {
            var ds = Page.DataContainer.Datastores.FirstOrDefault(d => d.TableName == table) ?? Page.DataContainer.Datastores[0];
            if (ds.Form.IsCellInvisible(row, column)) { Noris.Clients.Client.Output.WriteLine("KALENDÁŘ skrytý"); return; }
            var date = ds.Rows.Count > row ? ds.GetItem(row, column) as DateTime? : null;
            Noris.Clients.Client.Output.WriteLine("KALENDÁŘ " + (date?.ToString("yyyy-MM") ?? "") + ": svátky " + string.Join(",", group1.OrderBy(d => d))
                + "; nepracovní " + string.Join(",", group2.OrderBy(d => d)));
        }
    }

    public partial class DataForm : NrsDynPageControl
    {
        public class CalendarGroupsEventArgs : EventArgs
        {
            /// <summary>Months the calendar moved by.</summary>
            public int ChangedMonth { get; internal set; }
            public Noris.Srv.Int32Array Group1 { get; set; }
            public Noris.Srv.Int32Array Group2 { get; set; }
        }

        /// <summary>The calendar control asks for its groups of days (after the user moved it).</summary>
        public event EventHandler<CalendarGroupsEventArgs> CalendarGroups;
        internal void MoveCalendar(int months) => CalendarGroups?.Invoke(this, new CalendarGroupsEventArgs { ChangedMonth = months });
        readonly HashSet<(int, string)> _protected = new();
        readonly HashSet<string> _invisible = new();
        internal Noris.Srv.Datastore Ds;
        public bool IsClientRowFilter { get; set; }
        public bool IsClientRowFilterVisible { get; set; }
        public bool ReadOnly { get; set; }
        public bool RowSelectStandard { get; set; }
        /// <summary>Rows the user selected; the first is the current one.</summary>
        public List<int> Selected { get; } = new List<int>();

        public void UnselectAllRows() => Selected.Clear();
        internal void ClearState() { Selected.Clear(); _protected.Clear(); _invisible.Clear(); }
        public void SelectRow(int row, bool select) { Selected.Remove(row); if (select) Selected.Add(row); }
        public void GetSelectedRowNumbers(out Noris.Srv.Int32Array rows) => rows = new Noris.Srv.Int32Array(Selected);
        public int GetCurrentRowNumber() => Selected.Count > 0 ? Selected[0] : 0;
        /// <summary>Hides the columns ("a,b") in every row.</summary>
        public void ColumnInvisible(string columns, bool invisible) { foreach (var c in columns.Split(',')) if (invisible) _invisible.Add(c); else _invisible.Remove(c); }
        /// <summary>Hides the relation column with its reference.</summary>
        public void ColumnStaticRelationInvisible(string column, bool invisible) => ColumnInvisible(column + "," + column + "_refer", invisible);
        /// <summary>Protects the column in every row.</summary>
        public void ColumnProtect(string column, bool protect) { for (int i = 0; Ds != null && i < Ds.Rows.Count; i++) CellProtect(i, column, protect); }
        public void CellStaticRelationProtect(int row, string column, bool protect) => CellProtect(row, column, protect);
        /// <summary>The form's own template of the datastore.</summary>
        public string TemplateFrm { get; set; }
        internal readonly Dictionary<string, Noris.Srv.CodeTable> DropDowns = new();
        /// <summary>Gives the column a fixed drop-down, its Select's items loaded.</summary>
        public void ApplyDDLB(CodeTableEventArgs e) { e.CodeTable.All(); DropDowns[e.ActualItem] = e.CodeTable; }
        public void CellFontAndColor(int row, string column, NrsFontColor color) { if (color != NrsFontColor.Black && color != NrsFontColor.Gray) Noris.Clients.Client.Output.WriteLine("  barva [" + ControlId + " " + row + "] " + column + ": " + color); }
        /// <summary>A protected cell cannot be edited in the client.</summary>
        public void CellProtect(int row, string column, bool protect) { if (protect) _protected.Add((row, column)); else _protected.Remove((row, column)); }
        public bool IsCellProtected(int row, string column) => _protected.Contains((row, column));
        public bool IsCellInvisible(int row, string column) => Ds == null || !Ds.Columns.Contains(column) || _invisible.Contains(column);
        public void ItemFocus(int row, string column) { }
        public void Refresh() { }
        public System.Data.DataRow GetCurrentRow() => Ds != null && Ds.Rows.Count > GetCurrentRowNumber() ? Ds.Rows[GetCurrentRowNumber()] : null;
    }
}



namespace Noris.UI.Window
{
    public enum ActionType { Open }
}
