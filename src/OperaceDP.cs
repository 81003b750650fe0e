/*
 * Runs a page with two datastores: a single-row header (hlavicka) with filter values and their A/N
 * flags, and a grid (polozky) of lcs.evidence rows for one zakazka. InitDynamicPage binds both
 * datastores, inserts the header row and fills it through _NactiHlavicku. From then on, header
 * relation and flag changes call _NactiPolozky, which builds a filtered SQL query, retrieves the
 * rows and sets cell protection again. Every reload first goes through _AskAndSave, so unsaved
 * grid edits are saved, discarded or the action is stopped. _Save writes deleted, new and modified
 * rows in one transaction, and grid events are passed on to OdvedeniOperaceInst static handlers.
 */
using System;

using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.UI.DynPage;

using ASOL.Framework.Shared.Data;
using Noris.Cyvelin.Srv.Attributes;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Interaktivní vrstva pro NrsDynamicPage
    /// </summary>
    internal class OperaceDP : Noris.Srv.NrsDynamicPage
    {
        #region Private
        /// <summary>
        /// Record number passed by the caller. New grid rows, the pausal lookup and the follow-up
        /// functions use it, while the SQL in _NactiPolozky reads zakazka from the header row
        /// instead.
        /// </summary>
        private int _Zakazka;
        /// <summary>
        /// Grid datastore, assigned in InitDynamicPage, so it is not usable before that call.
        /// </summary>
        private Noris.Srv.Datastore _Polozky;
        /// <summary>
        /// Header datastore; all reads and writes use its row 0, which InitDynamicPage inserts.
        /// </summary>
        private Noris.Srv.Datastore _Hlavicka;
        #endregion
        public OperaceDP(int zakazka)
        {
            this.Template = "/app/cyvelin/synebex/forms/w_odvadeni_operaci";
            _Zakazka = zakazka;
        }
        /// <summary>
        /// Načte položky
        /// </summary>
        private void _NactiPolozky()
        {
            // The Reset below would drop unsaved grid edits, so the user is asked first. Cancel
            // stops the process, and a No answer has already rejected the changes.
            if (_AskAndSave() == _SaveResult.Cancel)
                Message.StopProcess();

            int zakazka = this._Hlavicka.GetItemInt32(0, "zakazka");
            int operace_postupu = this._Hlavicka.GetItemInt32(0, "operace_postupu");
            int zamestnanec = this._Hlavicka.GetItemInt32(0, "zamestnanec");
            int etapa = this._Hlavicka.GetItemInt32(0, "vyrobni_etapa");
            int expozitura = this._Hlavicka.GetItemInt32(0, "expozitura");
            // Only the exact value A counts as set; N or any other value leaves pausal false.
            bool pausal = _Hlavicka.GetItemString(0, "pausal").Equals("A");

            // The grid is cleared before the new query is set and retrieved.
            _Polozky.Reset();
            // Base query: each evidence row of the header zakazka, joined with display names,
            // references and the polozky_hlavicka price and flag columns. Left joins keep rows
            // whose related record is absent, and extra AND conditions are appended below.
            string sql = @"SELECT oo.*,
z.reference_subjektu zakazka_refer,
z.nazev_subjektu zakazka_nazev,
op.nazev operace_postupu_nazev,
op.reference operace_postupu_refer,
zamestnanec.nazev_subjektu zamestnanec_nazev,
zamestnanec.reference_subjektu zamestnanec_refer,
polozka.nazev_subjektu polozka_nazev,
polozka.reference_subjektu polozka_refer,
ph.jednotka,
ph.plocha,
ph.souctovat,
ph.je_soucet,
ph.cena_merna cena_merna_kalk,
ph.cena_kusova cena_kusova_kalk,
ph.mzdova_slozka,
ph.fakturovat,
ph.k_expedici,
separace.nazev_barvy separace_nazev
FROM lcs.evidence oo
LEFT OUTER JOIN lcs.zakazky z on z.cislo_subjektu=oo.zakazka
LEFT OUTER JOIN lcs.operace_postupu op on op.cislo_nonsubjektu = oo.operace_postupu
LEFT OUTER JOIN lcs.subjekty zamestnanec on zamestnanec.cislo_subjektu = oo.zamestnanec
LEFT OUTER JOIN lcs.subjekty polozka on polozka.cislo_subjektu = oo.polozka
LEFT OUTER JOIN lcs.polozky_hlavicka ph on ph.cislo_subjektu = oo.polozka
LEFT OUTER JOIN lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa
LEFT OUTER JOIN lcs.separace_22 separace on oo.separace = separace.cislo_nonsubjektu
WHERE oo.zakazka = " + Format.ToSql(zakazka);
			// A filter applies only when its value is positive and its header flag is exactly A.
			// For example, zamestnanec 15 with zamestnanec_filtr N adds nothing.
			if (zamestnanec > 0 && _Hlavicka.GetItemString(0, "zamestnanec_filtr").Equals("A")){
                sql += " and oo.zamestnanec = " + Format.ToSql(zamestnanec);
            }
            // Pausal mode limits the grid to items whose polozky_hlavicka.druh is L.
            if (pausal)
            {
                sql += " and ph.druh='L'";
            }
            // An active operation filter takes precedence: when it applies, the expozitura and
            // vyrobni_etapa filters, which work on the stage joined through the operation, are
            // skipped.
            if (operace_postupu > 0 && _Hlavicka.GetItemString(0, "operace_postupu_filtr").Equals("A"))
            {
                sql += " and oo.operace_postupu =" + Format.ToSql(operace_postupu);
            }
            else
            {
                // Both stage filters can apply together, each on the etapa_zakazky row reached
                // through op.etapa.
                if (expozitura > 0 && _Hlavicka.GetItemString(0, "expozitura_filtr").Equals("A"))
                    sql += " and ez.expozitura = " + Format.ToSql(expozitura);
                if (etapa > 0 && _Hlavicka.GetItemString(0, "vyrobni_etapa_filtr").Equals("A"))
                    sql += " and ez.vyrobni_etapa = " + Format.ToSql(etapa);
            }

            // Newest records come first.
            sql += " order by oo.datum desc";
            _Polozky.SetSqlSelect(sql);
            _Polozky.Retrieve(); 
            // Called after Retrieve so the currency code is set on the rows just loaded.
            OdvedeniOperaceInst.SetKodMenyZakaznika(_Polozky);
            // A blank row is prepended for each pair returned by NeodvedenePausaly only when the
            // page was opened with the pausal action and the pausal flag is still set. Each
            // _AddNewRow inserts at index 0, so the pairs end up in reverse order above the
            // retrieved rows.
            if (SenderAction.Equals("pausal") & pausal)
            {
                List<ZakazkyInst.pair> operace_postupu_poloha_doplnit;
                ZakazkyInst.NeodvedenePausaly(_Zakazka, out operace_postupu_poloha_doplnit );
                foreach (ZakazkyInst.pair pair in operace_postupu_poloha_doplnit)
                {
                    _AddNewRow(pair.operace_postupu, pair.polozka);
                }
            }            
            // The form is refreshed before protection is set for every row, including the rows
            // just added.
            Form.RefreshImmediate();

            _protectRows();
        }
        /// <summary>
        /// Nastaví vzhled podle nastavení hlavičky.
        /// </summary>
        private void _protectRows()
        {
            // Sets cell protection on every grid row again. It runs after each reload, add and
            // duplicate, because those steps create or replace rows.
            int operace_postupu = _Hlavicka.GetItemInt32(0, "operace_postupu");
            int zamestnanec = _Hlavicka.GetItemInt32(0, "zamestnanec");
            
            for (int i = 0; i < _Polozky.Rows.Count; i++)
            {
                // General protection comes first, then OdvedeniOperaceInst rules; the header-based
                // settings below are applied after both.
                Globals.ProtectRow(_Polozky, i, new StringArray(), true);
                OdvedeniOperaceInst.LogicProtect(_Polozky, i);

                // Uživatel může počítat pouze své operace.
                _Polozky.Form.CellProtect(i, "operace_postupu", (operace_postupu > 0));
                // A header value above zero locks the matching grid columns, so rows stay tied to
                // the chosen operation or employee; with header value 0 these calls unprotect the
                // columns.
                _Polozky.Form.CellProtect(i, "operace_postupu_refer", (operace_postupu > 0));
                _Polozky.Form.CellProtect(i, "zamestnanec", (zamestnanec > 0));
                _Polozky.Form.CellProtect(i, "zamestnanec_nazev", (zamestnanec > 0));
                // datum is protected on every row regardless of the header.
                _Polozky.Form.CellProtect(i, "datum", true);
            }
        }
     
        /// <summary>
        /// Základní nastavení číselníků
        /// </summary>
        protected override void RelationData(RelationDataEventArgs e)
        {
            // Maps each relation column to the class used to browse its values; polozka also gets
            // a folder, and other columns are left unchanged.
            switch (e.RelationColumnName)
            {
                case "zamestnanec":
                    e.ClassNumber = 39;
                    break;
                case "zakazka":
                    e.ClassNumber = 22017;
                    break;
                case "expozitura":
                    e.ClassNumber = 41;
                    break;
                case "vyrobni_etapa":
                    e.ClassNumber = 22269;
                    break;
                case "operace_postupu":
                    e.ClassNumber = 22296;
                    break;
                case "polozka":
                    e.ClassNumber = 22016;
                    e.FolderNumber = 22016;
                    break;
                case "separace":
                    e.ClassNumber = 22280;
                    break;
                default:
                    break;
            }
        }
        protected override void RelationFill(RelationFillEventArgs e)
        {
            // Header relations are narrowed to the current header zakazka. Grid relations first
            // get the shared OdvedeniOperaceInst filtering and then limits taken from the header.
            if (e.ActualDs == _Hlavicka)
            {
                int zakazka = _Hlavicka.GetItemInt32(0, "zakazka");
                switch (e.RelationData.RelationColumnName)
                {
                    case "vyrobni_etapa":
                        // vyrobni_etapa choices are limited, through a right-side relation, to
                        // those used in etapa_zakazky rows of this zakazka.
                        int etapaVyrRelationNr = e.Omd.BrowseData.BigFilter.NewRelation(22295, 22925, "lcs.etapa_zakazky.vyrobni_etapa", RelationSide.Right);
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(etapaVyrRelationNr, 22924, "lcs.etapa_zakazky.zakazka", "=", zakazka);
                        break;

                    case "operace_postupu":
                        // Only operations whose zakazka matches the header can be picked.
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22936, "lcs.operace_postupu.zakazka", "=", zakazka);
                        break;
                    case "zamestnanec":
                        int expozitura = _Hlavicka.GetItemInt32(0, "expozitura");
                        // Without an expozitura the employee browse is not narrowed.
                        if (expozitura > 0)  
                            _FiltrujZamestnanceDleExpozitury(e.Omd.BrowseData.BigFilter, expozitura);
                        break;
                    default:
                        break;
                }
            }
            else if (e.ActualDs == _Polozky)
            {
                // The shared grid filtering runs first, and the page-specific conditions below are
                // added after it.
                OdvedeniOperaceInst.StaticRelationFill(e);

                int expozitura = _Hlavicka.GetItemInt32(0, "expozitura");
                int vyrobni_etapa = _Hlavicka.GetItemInt32(0, "vyrobni_etapa");

                switch (e.RelationData.RelationColumnName)
                {
                    case "operace_postupu":
                        // When either stage value on the header is non-zero, operations are
                        // filtered through their etapa relation. Each non-zero value adds its own
                        // condition, so both can apply.
                        if (expozitura != 0 || vyrobni_etapa != 0)
                        {
                            int etapaRelationNr = e.Omd.BrowseData.BigFilter.NewRelation(22296, 22928, "lcs.operace_postupu.etapa", RelationSide.Left);
                            if (expozitura != 0)
                                e.Omd.BrowseData.BigFilter.AddFilterRelation(etapaRelationNr, 22925, "lcs.etapa_zakazky.expozitura", "=", expozitura);
                            if (vyrobni_etapa != 0)
                                e.Omd.BrowseData.BigFilter.AddFilterRelation(etapaRelationNr, 22923, "lcs.etapa_zakazky.vyrobni_etapa", "=", vyrobni_etapa);
                        }
                        break;
                    case "zamestnanec":
                        if (expozitura > 0)
                            _FiltrujZamestnanceDleExpozitury(e.Omd.BrowseData.BigFilter, expozitura);
                        break;
                    case "polozka":
                        // N is the default when pausal is empty, so only an explicit A limits
                        // items to druh L, the same rule the SQL in _NactiPolozky uses.
                        if (_Hlavicka.GetItemString(0, "pausal", "N").Equals("A"))
                        {
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.druh", "=", "L");
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Filtruje zaměstnance
        /// </summary>
        /// <param name="bigFilter"></param>
        /// <param name="expozitura"></param>
        private void _FiltrujZamestnanceDleExpozitury(BigFilter bigFilter, int expozitura)
        {
            // Adds two expression filters: the employee's pobocka must equal the header
            // expozitura, and je_zamestnanec must be A.
            bigFilter.AddFilterExpression(0, "lcs.zamestnanci.pobocka", "lcs.zamestnanci.pobocka = " + Format.ToSql(expozitura));
            bigFilter.AddFilterExpression(0, "lcs.zamestnanci.je_zamestnanec", "lcs.zamestnanci.je_zamestnanec = 'A'");
        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            // Both datastores are bound to the page container before the header row is inserted;
            // every later header access uses this row 0.
            _Hlavicka = DataContainer.Datastores["hlavicka"];
            _Hlavicka.DataContainer = DataContainer;
            _Polozky = DataContainer.Datastores["polozky"];
            _Polozky.DataContainer = DataContainer;
            _Hlavicka.InsertRow();
            // The pausal entry point switches all four filters off and turns pausal mode on before
            // the header is filled.
            if (SenderAction.Equals("pausal"))
            {
                _Hlavicka.SetItem<String>(0, "expozitura_filtr", "N");
                _Hlavicka.SetItem<String>(0, "vyrobni_etapa_filtr", "N");
                _Hlavicka.SetItem<String>(0, "operace_postupu_filtr", "N");
                _Hlavicka.SetItem<String>(0, "zamestnanec_filtr", "N");
                _Hlavicka.SetItem<String>(0, "pausal", "A");
            }
            _NactiHlavicku();
        }
        private void _NactiHlavicku()
        {
            // Fills the header. zakazka comes from the caller, the employee from the logged-on
            // user, and the operation from aktualni_operace of the record.
            DataContainer.SetRelation(_Hlavicka, 0, "zakazka", _Zakazka);
            // When JsemKontrolor is false, the user's own employee is preset, and _protectRows
            // then locks the grid zamestnanec columns.
            if (!PracovnikInst.JsemKontrolor())
            {
                _Hlavicka.SetItem(0, "zamestnanec", gCache.UserNumber);
                _Hlavicka.SetItem(0, "zamestnanec_nazev", gCache.UserName);
            }
            int? act_op_poloha = null;
            // For any non-empty SenderAction, including pausal, act_op_poloha stays null and the
            // header operation is set to null. The same rule applies when this method runs again
            // after a follow-up function.
            if (string.IsNullOrEmpty(SenderAction))
                act_op_poloha = SqlSelect.GetAttribute<int?>(new RecordId(22017, _Zakazka), "aktualni_operace", Noris.Repo.Classes.AttributeTypes.Master);
            DataContainer.SetRelation(_Hlavicka, 0, "operace_postupu", act_op_poloha);
        }

        public override void SetMenuParams(Noris.UI.Menu windowMenu, Noris.UI.Menu popMenu, Noris.UI.Window.ActionType actionType)
        {
            // Builds a Home menu with two groups. The Editace group has action ids (save, refresh,
            // add_item, delete_item, duplicate_item) that ExecuteMenuAction handles, and the
            // Funkce group is filled from the listed function numbers.
            Noris.UI.MenuItem itemCommandEdit = 
                new Noris.UI.MenuItem("Editace", "", Noris.UI.MenuItem.ItemTypes.Normal, "", false, null, true);
            itemCommandEdit.Items.Add(new Noris.UI.MenuItem("Uložit", "save", Noris.UI.MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/frmsave.gif", true, new Noris.UI.Menu.HotKey("F2", false, true), true));
            itemCommandEdit.Items.Add(new Noris.UI.MenuItem("Obnovit", "refresh", Noris.UI.MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/refresh.gif", true, new Noris.UI.Menu.HotKey("R", true, false), true));
            itemCommandEdit.Items.Add(new Noris.UI.MenuItem("Přidat položku", "add_item", Noris.UI.MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/itemnew.gif", true, new Noris.UI.Menu.HotKey("F2", true, false), true));
            itemCommandEdit.Items.Add(new Noris.UI.MenuItem("Smazat položku", "delete_item", Noris.UI.MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/itemdel.gif", true, new Noris.UI.Menu.HotKey("F3", true, false), true));
            itemCommandEdit.Items.Add(new Noris.UI.MenuItem("Duplikovat položku", "duplicate_item", Noris.UI.MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/itemdupl.gif", true, new Noris.UI.Menu.HotKey("D", true, false), true));

            Noris.UI.MenuItem itemSpecialCommand = 
                new Noris.UI.MenuItem("Funkce", "", Noris.UI.MenuItem.ItemTypes.Normal, "", false, null, true);

            Int32Array functionNumbers = new Int32Array(new int[] { 22721, 22003, 22332, 22734 });
            Globals.AddFunctionToMenu(itemSpecialCommand, functionNumbers);
           

            Noris.UI.MenuItem itemHome = 
                new Noris.UI.MenuItem(Message.GetMenuMessage("MnBrwHome"), "RibbonMenu_Home", Noris.UI.MenuItem.ItemTypes.Normal, "", false, null, true);
            itemHome.Items.Add(itemCommandEdit);
            itemHome.Items.Add(itemSpecialCommand);          
            
            windowMenu.AddMenu(itemHome);
            
        }
        /// <summary>
        /// Přidá nový řádek
        /// </summary>
        /// <param name="operace_postupu"></param>
        private void _AddNewRow(int operace_postupu, int polozka)
        {

            // Inserts an empty row at index 0 and resets it. It then sets zakazka, plus the
            // operation, the header employee and the polozka, each only when positive. For
            // example, add_item with header operation 0 leaves operace_postupu unset.
            if (_Polozky != null)
            {
                DataRow row = _Polozky.NewRow();
                _Polozky.Rows.InsertAt(row, 0);
                // The reset runs before the relations are set, so the values set below replace
                // anything it writes to those columns.
                OdvedeniOperaceInst.StaticResetAfter(_Polozky, 0);
                DataContainer.SetRelation(_Polozky, 0, "zakazka", _Zakazka);
                if (operace_postupu > 0)
                    DataContainer.SetRelation(_Polozky, 0, "operace_postupu", operace_postupu);

                int zamestnanec = _Hlavicka.GetItemInt32(0, "zamestnanec");
                if (zamestnanec > 0)
                    DataContainer.SetRelation(_Polozky, 0, "zamestnanec", zamestnanec);
                if (polozka > 0)
                    DataContainer.SetRelation(_Polozky, 0, "polozka", polozka);
            }
        }
        /// <summary>
        /// Spouští akce
        /// </summary>
        /// <param name="e"></param>
        public override void ExecuteMenuAction(ExecuteMenuActionEventArgs e)
        {
            // selectedRow keeps 0 until deletion finishes, so the finally block can still select a
            // row when deleting fails part way.
            int selectedRow = 0;
            switch (e.Action)
            {
                case "save":
                    _Save();
                    break;
                case "add_item":
                    // New rows take the header operation; _protectRows then locks the operation
                    // columns if it is set, and focus moves to the first column still to fill.
                    _AddNewRow(_Hlavicka.GetItemInt32(0, "operace_postupu"), 0);
                    _protectRows();
                    _Polozky.Form.ItemFocus(0, _ColumnToFocus(0));
                    break;
                case "duplicate_item":
                    // Only the operation, employee and polozka of the focused row are copied to a
                    // new top row; quantities and other values are not.
                    DataRow originRow = _Polozky.Form.GetCurrentRow();
                    if (originRow == null)
                        Message.Error("Nebyl nalezen zdrojový řádek");

                    DataRow row = _Polozky.NewRow();
                    _Polozky.Rows.InsertAt(row, 0);
                    OdvedeniOperaceInst.StaticResetAfter(_Polozky, 0);
                    DataContainer.SetRelation(_Polozky, 0, "zakazka", _Zakazka);
                    // Values are read through the source row object, not its index, because
                    // InsertAt has moved that row down by one.
                    DataContainer.SetRelation(_Polozky, 0, "operace_postupu", Datastore.GetItem<int?>(originRow, "operace_postupu"));
                    DataContainer.SetRelation(_Polozky, 0, "zamestnanec", Datastore.GetItem<int?>(originRow, "zamestnanec"));
                    DataContainer.SetRelation(_Polozky, 0, "polozka", Datastore.GetItem<int?>(originRow, "polozka"));
                    _protectRows();
                    _Polozky.Form.ItemFocus(0, _ColumnToFocus(0));
                    break;
                case "delete_item":
                    try
                    {
                        Int32Array selectedRows;
                        _Polozky.Form.GetSelectedRowNumbers(out selectedRows);
                        if (selectedRows.Count == 0)
                            Message.Error("Musí být vybrána alespoň jedna položka");

                        // Rows are deleted from the highest index down, so the indexes still to be
                        // deleted do not shift. For selections 2 and 5, row 5 is deleted first.
                        selectedRows.Sort();
                        for (int r = selectedRows.Count - 1; r >= 0; r--)
                            _Polozky.DeleteRow(selectedRows[r]);

                        // After sorting, the lowest deleted index is kept for selecting a row
                        // afterwards.
                        selectedRow = selectedRows[0];

                    }
                    finally
                    {
                        // Selects the row that moved into the first deleted position, or the last
                        // row when that index is past the end. For example, with 4 rows left and
                        // selectedRow 4, row 3 is selected.
                        int cnt = _Polozky.RowCount();
                        if (cnt > 0)
                        {
                            if (selectedRow < cnt)
                                _Polozky.Form.SelectRow(selectedRow, true);
                            else
                                _Polozky.Form.SelectRow(cnt - 1, true);
                        }
                    }

                    break;
                case "refresh":
                    // refresh goes through _NactiPolozky, so unsaved edits bring up the save
                    // prompt first.
                    _NactiPolozky();
                    break;
                case "kontrolni_list":
                    int oper = _Hlavicka.GetItemInt32(0, "operace_postupu");
                    // The check list function needs an operation on the header; otherwise only a
                    // warning is shown.
                    if (oper > 0)
                    {
                        OperacePostupuInst.RunFunctionKontrolniList(oper);
                    }
                    else 
                    { 
                        Message.Warning("Na hlavičce není vyplněna operace postupu.");
                    }
                    break;


#region Zde se děj magie...
                case "posli_dal":
                case "vratit_zpet":
                case "OpakujEtapu":
                    // These actions start a function of the zakazka class on _Zakazka only after
                    // pending edits are saved or discarded. The function's name is the action id,
                    // and it is looked up for the record's folder. Afterwards the header is filled
                    // again.
                    if (_AskAndSave() != _SaveResult.Cancel)
                    {
                        INrsCowley function = NrsCowley.GetCowley(22017, e.Action, SqlSelect.GetFolderNumber(_Zakazka));
                        function.Initialize(_Zakazka, this);
                        function.RunDialog();
                        _NactiHlavicku();
                    }
                    break;
#endregion
            }
        }
        /// <summary>
        /// Vrátí název sloupce, který by se měl editovat
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private String _ColumnToFocus(int row)
        {
            // Returns the first listed column that is visible, not protected and empty; pocet also
            // qualifies when filled. When nothing qualifies, result still holds the last name
            // tried, separace_nazev. For example, with the operation and employee locked by the
            // header, the search stops at polozka_nazev if that is empty.
            String result = "";
            StringArray columnNames = new StringArray(new String[] {"operace_postupu_refer",
                                                                        "zamestnanec_nazev",
                                                                        "polozka_nazev",
                                                                        "sirka",
                                                                        "delka",
                                                                        "mnozstvi",
                                                                        "pocet",
                                                                        "expedice",
																		"kolo_etapy",
																		"separace_nazev"});
            for (int i = 0; i < columnNames.Length; i++)
            {
                result = columnNames[i];
                if (!_Polozky.Form.IsCellInvisible(row, result) && 
                    !_Polozky.Form.IsCellProtected(row, result) &&
                    (_Polozky.IsNull(row, result) || result == "pocet"))
                {
                    break;
                }
            }
            return result;
        }
        private void _CheckBrowse()
        {
            bool ok = true;
            foreach (DataRow row in _Polozky.Rows)
            {
                if (Datastore.GetItemInt32(row, "zamestnanec", 0) == 0) ok = false;
                if (Datastore.GetItemInt32(row, "operace_postupu", 0) == 0) ok = false;
                if (Datastore.GetItemInt32(row, "polozka", 0) == 0) ok = false;
                if (!ok) Message.Error("Vyplňte požadovaná pole!");
            }
        }

        /// <summary>
        /// Zeptá se a pokud chce, tak uloží.
        /// </summary>
        private _SaveResult _AskAndSave()
        {
            // Returns Yes without asking when the grid has no changes.
            _SaveResult result = _SaveResult.Yes;
            if (_Polozky.HasChanges())
            {
                // Starts as Cancel, so any answer other than 0 or 1, or answer 0 with _Save
                // returning false, gives Cancel. Answer 0 saves; answer 1 rejects the grid changes
                // and redraws the grid.
                result = _SaveResult.Cancel;
                Noris.Srv.ModalWindows.AskData askData = new Noris.Srv.ModalWindows.AskData();
                askData.ButtonType = Noris.Srv.ModalWindows.ButtonTypes.YesNoCancel;
                askData.Text = "V přehledu jsou neuložené změny. Chcete uložit změny?";
                int answer = Noris.Srv.ModalWindows.Ask(askData);
                if (answer == 0)
                {
                    if (_Save()) result = _SaveResult.Yes;
                }
                else if (answer == 1)
                {
                    _Polozky.RejectChanges();
                    _Polozky.Form.Refresh();
                    result = _SaveResult.No;
                }
            }
            return result;
        }

        private bool _Save()
        {
            // Writes all grid changes in one transaction: deleted rows first, by
            // cislo_nonsubjektu, then each new or modified row through one reused
            // OdvedeniOperaceInst instance. End in the finally block runs whether or not
            // SetComplete was reached.
            bool ok = true;
            try
            {
                try
                {
                    OdvedeniOperaceInst odvedeniInst = (OdvedeniOperaceInst)NrsInstance.GetInstance(22018, 22012);
                    DbTransaction.Current.Begin();
                    // Deleted rows with no positive cislo_nonsubjektu are dropped without a
                    // database delete.
                    if (_Polozky.Deleted != null)
                    {
                        for (int i = 0; i < _Polozky.Deleted.RowCount(); i++)
                        {
                            int eevidence = _Polozky.Deleted.GetItemInt32(i, "cislo_nonsubjektu", 0);
                            if (eevidence > 0)
                                NrsInstance.Delete(22018, eevidence);
                        }
                    }

                    for (int i = 0; i < _Polozky.Rows.Count; i++)
                    {
                        // A modified row loads its stored record and a new row resets the
                        // instance, so the copy below goes onto either the existing master row or
                        // a fresh one.
                        if (_Polozky.IsRowModified(i))
                            odvedeniInst.Retrieve(_Polozky.GetItemInt32(i, "cislo_nonsubjektu"));
                        else if (_Polozky.IsRowNew(i))
                            odvedeniInst.Reset();
                        if (_Polozky.IsRowModified(i) || _Polozky.IsRowNew(i))
                        {
                            // pocet is required on every row written; mnozstvi is required only
                            // when the row has a cena_merna_kalk value.
                            if (_Polozky.IsNull(i, "pocet"))
                                Message.Error("Počet musí být zadán.");

                            if (_Polozky.Columns.Contains("cena_merna_kalk")
                                && !_Polozky.IsNull(i, "cena_merna_kalk") 
                                && _Polozky.IsNull(i, "mnozstvi"))
                                    Message.Error("Množství musí být zadáno.");
							// cislo_nonsubjektu is excluded from the copy, so the record number
							// held by the instance is kept. After Update, that number is written
							// back into the grid row, which links a new row to its new record.
							Datastore.CopyValues(_Polozky.Rows[i], odvedeniInst.Master.Rows[0], false, new StringArray(new String[] { "cislo_nonsubjektu" }));
                            odvedeniInst.Update();
                            _Polozky.SetItem(i, "cislo_nonsubjektu", odvedeniInst.RecordNumber);
                        }
                    }
                    // The deleted list is cleared and the changes accepted only after every write
                    // has gone through, around marking the transaction complete.
                    if (_Polozky.Deleted != null)
                    {
                        _Polozky.Deleted.Clear();
                    }
                    DbTransaction.Current.SetComplete();
                    _Polozky.AcceptChanges();


                }
                catch (NrsException e)
                {
                    // When a write fails, ok becomes false and the message is reported;
                    // SetComplete and AcceptChanges are not reached.
                    ok = false;
                    Message.Error("Nepodařilo se uložit položky: " + e.Message);
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
            return ok;

        }
        protected override void RelationChangedBefore(RelationChangedEventArgs e)
        {
            // Before a header relation changes, pending grid edits must be saved or discarded; a
            // Cancel answer stops the change.
            if (e.ActualDs == _Hlavicka)
            {
                if (_Polozky.HasChanges())
                {
                    if (_SaveResult.Cancel == _AskAndSave())
                        Message.StopProcess();
                }
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if (e.ActualDs == _Hlavicka)
            {
                // Header changes reload the grid; expozitura and vyrobni_etapa changes reload it
                // only while the header operation is 0.
                switch (e.RelationData.RelationColumnName)
                {
                    case "expozitura":
                    case "vyrobni_etapa":
                        if (_Hlavicka.GetItemInt32(0, "operace_postupu") == 0)
                            _NactiPolozky();
                        break;
                    case "operace_postupu":
                        // When an operation is picked in insert mode, the expozitura and
                        // vyrobni_etapa of its etapa are copied into the header before the reload,
                        // so the header matches the chosen operation.
                        if (e.InsertMode)
                        {
                            int etapa = SqlSelect.GetAttributeInt32(22296, e.NewValue, "etapa");
                            int expr = SqlSelect.GetAttributeInt32(22295, etapa, "expozitura");
                            int vyretpa = SqlSelect.GetAttributeInt32(22295, etapa, "vyrobni_etapa");
                            DataContainer.SetRelation(_Hlavicka, 0, "expozitura", expr);
                            DataContainer.SetRelation(_Hlavicka, 0, "vyrobni_etapa", vyretpa);
                        }
                        _NactiPolozky();
                        break;
                    case "zamestnanec":
                        _NactiPolozky();
                        break;
                    default:
                        break;
                }
            }
            else if (e.ActualDs == _Polozky)
            {
                // Grid relation changes go to the shared handler; then focus moves to the next
                // column to fill in the same row.
                OdvedeniOperaceInst.StaticRelationChangedAfter(e);
                string focusPocet = _ColumnToFocus(e.ActualRow);
                if (focusPocet.Length > 0) _Polozky.Form.ItemFocus(e.ActualRow, focusPocet);
            }
        }
        
        protected override void RetrieveAfter(RetrieveEventArgs e)
        {
            // The shared handler always gets the grid, whichever datastore was retrieved.
            OdvedeniOperaceInst.StaticRetrieveAfter(_Polozky);
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.ActualDs == _Hlavicka)
            {
                // Toggling any filter flag or pausal reloads the grid. Other header items are
                // ignored here, and every grid item change goes to the shared handler.
                switch (e.ActualItem)
                {
                    case "expozitura_filtr":
                    case "vyrobni_etapa_filtr":
                    case "operace_postupu_filtr":
                    case "zamestnanec_filtr":
                    case "pausal":
                        _NactiPolozky();
                        break;
                }
            }
            else {
                OdvedeniOperaceInst.StaticItemChangedAfter(e);
            }
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
 	        // An update is routed through _Save, and a false result stops the process.
 	        if (!_Save())
                Message.StopProcess();
        }

        /// <summary>
        /// Result of _AskAndSave: Yes means saved or nothing to save, No means the changes were
        /// discarded, and Cancel means the caller should stop.
        /// </summary>
        private enum _SaveResult
        {
            Yes,
            No,
            Cancel
        }
    }
}
