/*
 * Shows the technological procedure of one production order as a read-only grid of its operations,
 * grouped and ordered by stage. The constructor stores the order number, and InitDynamicPage
 * inserts a relation row holding it into the first datastore. When the "zakazka" relation changes,
 * RelationChangedAfter calls _LoadBrowse, which fills the shared Browse datastore with SQL and
 * then colours its cells. Menu actions, double clicks and cowley commands all open dialogs or
 * change records, and then reload the grid. _RefreshPolozek reads the order back from that
 * relation row, not from the field.
 */
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DynPage;
using System;
using System.ComponentModel;
using System.Linq;

namespace Noris.Cyvelin.Synebex
{
    class DPTechPostup:NrsDynamicPage
    {
        /// <summary>
        /// Record number given to the constructor. The menu state check, the operation dialog and
        /// the cowley commands read it directly.
        /// </summary>
        int Zakazka;
        const string DataForm = "myDataForm";
        /// <summary>
        /// Grid datastore named by DataForm. It is assigned in the constructor and looked up again
        /// in InitDynamicPage.
        /// </summary>
        Noris.Srv.Datastore Browse;

        public DPTechPostup(int recordNumber)
        {
            Template = "/app/cyvelin/synebex/forms/w_technologicky_postup";

            Browse = DataContainer.Datastores[DataForm];

            Zakazka = recordNumber;
        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            e.OnCloseQuery = false;
            Browse = DataContainer.Datastores[DataForm];

            //relace ve stores
            int row = DataContainer.Datastores[0].InsertRow();
            // Row 0 of the first datastore carries the order relation, and _RefreshPolozek reads
            // "zakazka" from that row. So this row has to stay the first row of that datastore.
            DataContainer.SetRelation(DataContainer.Datastores[0], row, "zakazka", Zakazka);
        }

        void _LoadBrowse(int zakazka)
        {
            // Clears the rows of the previous order before the new SELECT is set and retrieved.
            Browse.Reset();

            // Returns one row per operation of every stage of the order. "poradi" joins the
            // stage's planning-group order and the operation order, padded to two digits: group 3
            // and operation 7 give "3.07". The left join on zahajil keeps operations that nobody
            // has started, with zahajil null. The inner joins keep only operations whose stage has
            // a planning-group row, a branch subject and an operation subject.
            string sql = "select op.cislo_nonsubjektu,ez.vyrobni_etapa, s1.reference_subjektu as vyrobni_etapa_refer,ez.expozitura,ex.reference_subjektu as expozitura_refer,cast(ps.poradi as varchar(2)) + '.' + right('00' + cast(op.poradi as varchar(2)),2) poradi,op.operace,s2.reference_subjektu as operace_refer, s2.nazev_subjektu as operace_nazev,op.datum_zahajeni,op.zahajil,s3.nazev_subjektu zahajil_nazev,op.rucni_modifikace" +
                " from lcs.operace_postupu op join lcs.etapa_zakazky ez on op.etapa = ez.cislo_nonsubjektu join lcs.subjekty s1 on s1.cislo_subjektu = ez.vyrobni_etapa join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa join lcs.subjekty ex on ex.cislo_subjektu = ez.expozitura join lcs.subjekty s2 on s2.cislo_subjektu = op.operace left outer join lcs.subjekty s3 on s3.cislo_subjektu = op.zahajil " +
                " where ez.zakazka =" + Noris.Srv.Format.ToSql(zakazka) +
                " order by poradi";
            Browse.SetSqlSelect(sql);
            Browse.Retrieve();
            // Drops the previous selection so that the Edit and Delete actions do not act on stale
            // rows.
            Browse.Form.UnselectAllRows();

            // Colours are set per cell, so every retrieved row needs them applied.
            for (int i = 0; i < Browse.Rows.Count; i++)
            {
                //obarvení
                _SetColorsDatumZahajeniZahajil(i);
            }
        }

        public override void SetControlParams(NrsDynPageControl DPC)
        {
            switch (DPC.ControlId)
            {
                //default masterbrowse
                case DataForm:
                    DataForm formReferralNews = (DataForm)DPC;

                    formReferralNews.IsClientRowFilter = false;
                    formReferralNews.IsClientRowFilterVisible = false;
                    // The grid is never edited directly. Operations change only through the
                    // operation dialog opened by double click or by the menu.
                    formReferralNews.ReadOnly = true;
                    formReferralNews.RowSelectStandard = true;
                    break;
            }
        }

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "poradi":
                    // The record number of the clicked operation is passed to the dialog, which
                    // edits that existing operation.
                    int nonsubjekt = e.ActualDs.GetItemInt32(e.ActualRow, "cislo_nonsubjektu");

                    _OpenCreateOperace(nonsubjekt);
                    break;
            }
            
        }

        protected override void RelationData(RelationDataEventArgs e)
        {
            // Gives the class number for each relation column. Columns not listed here are left
            // unchanged.
            switch (e.RelationColumnName)
            {
                case "zakazka":
                    e.ClassNumber = 22017;
                    break;
                case "operace":
                    e.ClassNumber = 22015;
                    break;
                case "zahajil":
                    e.ClassNumber = 39;
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zakazka":
                    // A new order value reloads the whole grid for that order.
                    _LoadBrowse(e.NewValue);
                    break;
                case "zahajil":
                    // After the person who started the operation changes, the row is coloured
                    // again.
                    _SetColorsDatumZahajeniZahajil(e.ActualRow);
                    break;
            }
            
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "datum_zahajeni":
                    _SetColorsDatumZahajeniZahajil(e.ActualRow);
                    break;
            }
        }

        /// <summary>
        /// Grey marks a missing value and black a filled one. The "zahajil_nazev" cell is coloured
        /// from whether "zahajil" is null.
        /// </summary>
        void _SetColorsDatumZahajeniZahajil(int row)
        {
            Browse.Form.CellFontAndColor(row, "zahajil_nazev", Browse.IsNull(row, "zahajil") ? NrsFontColor.Gray : NrsFontColor.Black);
            Browse.Form.CellFontAndColor(row, "datum_zahajeni", Browse.IsNull(row, "datum_zahajeni") ? NrsFontColor.Gray : NrsFontColor.Black);
        }

        public override void SetMenuParams(Menu windowMenu, Menu popMenu, Noris.UI.Window.ActionType actionType)
        {
            bool enable = true;

            // Reads the order's state attribute as a string through the order's own class number.
            // It is then converted to StavZakazky.
            string stav = Noris.Srv.SqlSelect.GetAttributeString(Noris.Srv.SqlSelect.GetClassNumber(Zakazka), Zakazka, "stav_zakazky", false);

            StavZakazky stav_zakazky = (StavZakazky)Convert.ToInt32(stav);

            // Add, Edit and Delete are enabled only in the NaPrijmu, VeVyrobe and Pozastaveno
            // states. Refresh is always enabled.
            if (stav_zakazky != StavZakazky.NaPrijmu && stav_zakazky != StavZakazky.VeVyrobe && stav_zakazky != StavZakazky.Pozastaveno)
                enable = false;

            MenuItem itemOperace = new MenuItem("Operace", "", MenuItem.ItemTypes.Link, "", false, null, true);

            itemOperace.Items.Add(new MenuItem("Add", "add_oper", MenuItem.ItemTypes.Link, gCache.PicSchemaPath + "/Menu/itemnew.gif",
                   true, new Menu.HotKey("F2", true, false), enable));

            itemOperace.Items.Add(new MenuItem("Edit", "edit_oper", MenuItem.ItemTypes.Link, gCache.PicSchemaPath + "/Menu/frmopen.gif",
                      true, null, enable));

            itemOperace.Items.Add(new MenuItem("Delete", "delete_oper", MenuItem.ItemTypes.Link, gCache.PicSchemaPath + "/Menu/itemdel.gif",
                   true, new Menu.HotKey("F3", true, false), enable));

            itemOperace.Items.Add(new MenuItem("Refresh", "refresh", MenuItem.ItemTypes.Link, gCache.PicSchemaPath + "/Menu/refresh.gif",
                      true, new Menu.HotKey("R", true, false), true));

            MenuItem itemFunkce = new MenuItem("Funkce", "", MenuItem.ItemTypes.Link, "", false, null, true);
            // These function numbers are added under "Funkce" through Globals.AddFunctionToMenu.
            Int32Array ppsFunkce = new Int32Array(new int[] { 22717, 22719, 22733, 22721, 22003, 22332, 22734 , 22742});
            Globals.AddFunctionToMenu(itemFunkce, ppsFunkce);

            MenuItem ribbonHome = new MenuItem(Message.GetMenuMessage("MnBrwHome"), "RibbonMenu_Home", MenuItem.ItemTypes.Link, "", false, null, true);
            ribbonHome.Items.Add(itemOperace);
            ribbonHome.Items.Add(itemFunkce);

            windowMenu.AddMenu(ribbonHome);
        }

        public override void ExecuteMenuAction(ExecuteMenuActionEventArgs e)
        {
            int radek = 0;
            Int32Array vybraneRadky;

            switch (e.Action)
            {
                case "add_oper":
                    _OpenCreateOperace(0);
                    break;
                case "edit_oper":
                    // Edit works on the current row. After the dialog closes, the row index is
                    // selected again.
                    int nonsubjekt = _SelectedNonsubjekt(out radek);
                    _OpenCreateOperace(nonsubjekt);
                    Browse.Form.SelectRow(radek, true);
                    break;
                case "delete_oper":
                    vybraneRadky = new Int32Array();
                    Browse.Form.GetSelectedRowNumbers(out vybraneRadky);

                    if (vybraneRadky.Count > 0)
                    {
                        ModalWindows.AskData ad = new ModalWindows.AskData();
                        ad.Text = "Opravdu smazat vybrané operace postupu?";
                        ad.ButtonType = ModalWindows.ButtonTypes.YesNo;
                        ad.Title = "Delete";
                        int res = ModalWindows.Ask(ad);

                        // The code treats 0 as the confirming answer of the Yes/No dialog.
                        if (res == 0)
                        {
                            MessageContainer mc = new MessageContainer();

                            // Rows are deleted from the highest index down, so a deletion never
                            // shifts rows still waiting. With rows 2 and 5 selected, row 5 goes
                            // first and row 2 keeps its index.
                            vybraneRadky.Sort();
                            for (int i = vybraneRadky.Count - 1; i >= 0; i--)
                            {
                                try
                                {
                                    int vybrNonsubjekt = Browse.GetItemInt32(vybraneRadky[i], "cislo_nonsubjektu", 0);
                                    // A row whose cislo_nonsubjektu reads as 0 has no record to
                                    // delete and is only removed from the grid.
                                    if (vybrNonsubjekt > 0)
                                        NrsInstance.Delete(22296, vybrNonsubjekt);

                                    Browse.DeleteRow(vybraneRadky[i]);
                                }
                                catch (Noris.Srv.NrsException ex)
                                {
                                    mc.Add(ex.Message + "\r\n");
                                }

                            }
                            // The records were already deleted through NrsInstance. Clearing
                            // Deleted and accepting changes leaves the datastore with no pending
                            // deletions of its own.
                            if (Browse.Deleted != null)
                            {
                                Browse.Deleted.Clear();
                            }
                            Browse.AcceptChanges();

                            if (mc.Count > 0)
                                Message.Error(mc);
                        }
                    }
                    break;
                case "refresh":
                    _RefreshPolozek();
                    break;
                case "kontrolni_list":
                    int nonsubj = _SelectedNonsubjekt(out radek);
                    OperacePostupuInst.RunFunctionKontrolniList(nonsubj);
                    break;
                //komandy
                case "GenerujPostup":
                case "UvolnitDoVyroby":
                case "VratitNaPrijem":
                case "PozastaveniZakazky":
                case "posli_dal":
                case "vratit_zpet":
                case "OpakujEtapu":
                    // Each listed command runs the cowley of that action name for class 22017 on
                    // the order's folder. The grid is reloaded afterwards, since the command may
                    // change operations.
                    INrsCowley cwl = NrsCowley.GetCowley(22017, e.Action, SqlSelect.GetFolderNumber(Zakazka), false);
                    cwl.Initialize(Zakazka, this);
                    cwl.RunDialog();
                    _RefreshPolozek();
                    break;
                default:
                    // Actions not handled here are ignored.
                    return;
            }
        }

        void _RefreshPolozek()
        {
            // The order number defaults to 0 if the relation row has no value.
            _LoadBrowse(DataContainer.Datastores[0].GetItemInt32(0, "zakazka", 0));
        }

        void _OpenCreateOperace(int nonsubjekt)
        {
            // A record number of 0 is passed by the Add action, and any other value opens that
            // operation.
            FormPageDP oper = FormPageDP.GetFormPageDP(22296, 22224, nonsubjekt, -1);
            OperacePostupuInst operPostupu = (OperacePostupuInst)oper;
            // Gives the operation dialog the page's order.
            operPostupu.Zakazka = Zakazka;

            oper.OpenDialog();
            // Re-runs the last SELECT set by _LoadBrowse so that the dialog's changes show in the
            // grid.
            Browse.Retrieve();
        }

        int _SelectedNonsubjekt(out int radek)
        {
            // The row index is returned through out so that the caller can select it again later.
            radek = Browse.Form.GetCurrentRowNumber();

            //získání z form č. nonsubjektu
            return Browse.GetItemInt32(radek, "cislo_nonsubjektu");
        }
    }
}
