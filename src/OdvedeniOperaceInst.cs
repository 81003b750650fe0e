/*
 * Holds the rules for records of class CisloTridy on top of NrsInstance: checks before save and
 * delete, defaults after reset and duplication, cell protection after retrieve, and reactions to
 * edits and relation changes. Several handlers pass work to public static counterparts that take a
 * Datastore and a row, so the same rules can run on other datastores, not only on Master row 0.
 * Much of the logic turns on the billing state vyuc_fak. C, S and A block changes. K is set when
 * the selling price is recalculated or locked. N is the default. Two prices are kept: cena_kalk
 * comes from the item's own prices and cena_var from the customer's order price list. Both are
 * computed as (piece price + measured price × mnozstvi) × pocet and rounded to four decimals.
 * LogicProtect runs after retrieve and after an item change, so the editable cells follow the
 * current data.
 */
using Noris.Base;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Noris.Srv;
using System;
using System.Data;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance třídy 22018 - Odvedení operace
    /// </summary>
	public class OdvedeniOperaceInst : NrsInstance
	{
        /// <summary>
        /// Číslo třídy 22018
        /// </summary>
        public const int CisloTridy = 22018;


        /// <summary>
        /// Rejects a save when exactly one of sirka and delka is filled; both empty or both filled
        /// pass, which matches how mnozstvi is derived from their product in
        /// StaticItemChangedAfter.
        /// </summary>
        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            if ((Master.IsNull(0, "sirka") && !Master.IsNull(0, "delka")) ||
                    (!Master.IsNull(0, "sirka") && Master.IsNull(0, "delka"))) Message.Error("Na odvedení operace nejsou korektně vyplněny rozměry.");
        }
		/// <summary>
		/// Master is reloaded before anything is tested. A record already transferred to wages
		/// (vyuc_mzdy A) is refused, and then the billing-state check of _KontrolaStavuFakturace
		/// applies.
		/// </summary>
		protected override void CheckBeforeDelete(DeleteEventArgs e)
		{
            Retrieve();
            if (Master.GetItemString(0, "vyuc_mzdy") == "A") Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Záznam odvedení byl přenesený do mezd a nelze smazat.");
            _KontrolaStavuFakturace();
		}
        

        /// <summary>
        /// Kontroluje zda lze daný záznam modifikovat či mazat. 
        /// Odvádění se nesmí mazat ani modifikovat pokud stav faktury je A - 'Fakturovaný', S - 'Stornovaný' nebo C - 'Zkontrolovaný'
        /// </summary>
        void _KontrolaStavuFakturace()
        {
            // A null billing state reads as an empty string and so passes the check.
            string stavFakturace = Master.GetItemString(0, "vyuc_fak", "");
            if (stavFakturace == "C" || stavFakturace == "S" || stavFakturace == "A")
            {
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Záznam odvedení je v jednom ze stavu Zkontrolováno,Stornováno nebo Fakturováno.Záznam nelze modifikovat ani mazat.");
            }
        }

        /// <summary>
        /// A copy starts as a fresh record: today's date, billing and wage states N, price lock off
        /// and the selling price cleared. Each column is touched only if Master has it.
        /// </summary>
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            if (Master.Columns.Contains("datum")) Master.SetItem(0, "datum", Noris.LCS.Base.Globals.GetDate());
            if (Master.Columns.Contains("vyuc_fak")) Master.SetItem(0, "vyuc_fak", "N");
            if (Master.Columns.Contains("cena_var")) Master.SetNull(0, "cena_var");
            if (Master.Columns.Contains("vyuc_mzdy")) Master.SetItem(0, "vyuc_mzdy", "N");
            if (Master.Columns.Contains("zamek_ceny")) Master.SetItem(0, "zamek_ceny", "N");
        }

        protected override void RetrieveAfter(RetrieveEventArgs e)
        {
            StaticRetrieveAfter(Master);
        }
        
        /// <summary>
        /// First substitutes the currency unit over the whole datastore, then sets cell protection
        /// for each row; public and static so other datastores with these columns can reuse it.
        /// </summary>
        public static void StaticRetrieveAfter(Datastore ds)
		{
            SetKodMenyZakaznika(ds);
            for (int row = 0; row < ds.RowCount(); row++)
            {
                LogicProtect(ds, row);
            }
		}

		/// <summary>
		/// Nastaví stavu fakturace na vyfakturováno
		/// </summary>
		protected void SetVyfakturovano()
		{
			Master.SetItem(0, "vyuc_fak", "A");
		}

        /// <summary>
        /// Přepočet ceny
        /// </summary>
        /// <param name="prodejni">Provest přepočet prodejní ceny?</param>
        /// <param name="kalkulacni">Provest přepočet kalkulační ceny?</param>
        public void PrepocetCeny(bool prodejni, bool kalkulacni)
        {
            // The selling-price step runs first. It checks HasChanges before writing anything,
            // while the calculation step writes cena_kalk.
            if (prodejni) PrepocetCenyVar();
            if (kalkulacni) PrepocetCenyKalk(Master, 0);
        }

        /// <summary>
        /// Computes cena_kalk from the item's prices in lcs.polozky_hlavicka. Example: piece 10,
        /// measured 2.5, mnozstvi 4, pocet 3 gives (10 + 2.5 × 4) × 3 = 60. Rows already
        /// transferred to wages only get a warning and keep their price. A row with no item clears
        /// cena_kalk. An item with no row found counts both prices as 0, and a null pocet counts as
        /// 1.
        /// </summary>
        static void PrepocetCenyKalk(Datastore ds, int row)
        {
            if (ds.GetItemString(row, "vyuc_mzdy") == "A")
            {
                Message.Warning("Záznam odvedení operace byl již převeden do mezd!");
                return;
            }
            decimal operaceCenaMerna = 0, operaceCenaKusova = 0;
            int plan = ds.GetItemInt32(row, "polozka", 0);
            if (plan == 0)
            {
                ds.SetNull(row, "cena_kalk");
                return;
            }
            DataRow planPol = VD.VD.SqlSelect_RetrieveDataRow($"SELECT top 1 cena_merna cena_merna_kalk, cena_kusova cena_kusova_kalk FROM lcs.polozky_hlavicka WHERE cislo_subjektu={Format.ToSql(plan)}");
            if (planPol != null)
            {
                operaceCenaMerna = Datastore.GetItemDecimal(planPol, "cena_merna_kalk");
                operaceCenaKusova = Datastore.GetItemDecimal(planPol, "cena_kusova_kalk");
            }
            decimal mnozstvi = ds.GetItemDecimal(row, "mnozstvi");
            decimal pocet = ds.GetItemDecimal(row, "pocet", 1);
            decimal cena = (operaceCenaKusova + operaceCenaMerna * mnozstvi) * pocet;
            cena = Math.Round(cena, 4);
            ds.SetItem(row, "cena_kalk", cena);
        }

        /// <summary>
        /// Recalculates cena_var from the order price list matching the row's item and the order's
        /// customer, and works only on a saved record. Billed (A) or cancelled (S) records are left
        /// unchanged. A checked one (C) gets a warning but is still recalculated. Columns are read
        /// by index into plan, zakazka, mnozstvi and pocet, and the customer and date come from
        /// attributes of the order.
        /// </summary>
        private void PrepocetCenyVar()
        {
            if (HasChanges) Message.Error("Výpočet prodejních cen nelze spouštět nad neuloženým záznamem.");
            String stavFakturace = Master.GetItemString(0, "vyuc_fak");
            if (stavFakturace == "A") { Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "Záznam odvedení operace byl již fakturován a nebude přepočítán."); return; }
            if (stavFakturace == "S") { Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "Záznam odvedení operace byl již stornován a nebude přepočítán."); return; }
            if (stavFakturace == "C") Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "Záznam odvedení operace byl již zkontrolován a bude přepočítán.");
            // Set before the price lookup, so the record ends in state K even when the price lock
            // keeps the old cena_var.
            Master.SetItem(0, "vyuc_fak", "K");
            decimal cena_var, cena_jednotkova_pp = 0, cena_jednotkova_pp_nova = 0;
            int plan = Master.GetItemInt32(0, 6, 0), zakazka = Master.GetItemInt32(0, 0, 0);
            int zakaznik = SqlSelect.GetAttributeInt32(VD.CislaTrid.Zakazky, zakazka, 22, false);
            DateTime datum = SqlSelect.GetAttributeDateTime(VD.CislaTrid.Zakazky, zakazka, 3, false);
            // Price-list rows come ordered by cislo_radky, and the loop below takes the first one
            // that applies.
            string sql = "select p.cislo_subjektu, p.cislo_objektu, p.podminka from lcs.zakazkovy_cenik_polozka_22 p "
            + "join lcs.zakazkovy_cenik_hlavicka_22 h on h.cislo_subjektu = p.cislo_subjektu "
            + "where h.polozka =" + Format.ToSql(plan) + " and h.zakaznik =" + Format.ToSql(zakaznik) + " order by p.cislo_radky";
            //z položky
            Datastore cenik = VD.VD.SqlSelect_CreateDatastore(sql);
            int rows = cenik.Retrieve();
            // Each pass clears fakturacni_podminka first. A row with a billing condition applies
            // only if this record passes that condition's filter; otherwise the next row is tried.
            // A row without a condition is taken at once and ends the search, even if later rows
            // have conditions. If the list is empty or no row applies, both unit prices stay 0 and
            // the computed price is 0.
            for (int i = 0; i < rows; i++)//procházím celý ceník a kontroluji zda neexistují fakturační podmínky
            {
                int objekt = cenik.GetItemInt32(i, 1, 0);
                Master.SetNull(0, "fakturacni_podminka");
                if (cenik.GetItemInt32(i, 2, 0) > 0)//pokud existuje fakturační podmínka, pak kontroluji zda se evidence nachází ve filtru
                {
                    BigFilter filter;
                    int fp = cenik.GetItemInt32(i, 2, 0);
                    // The condition's filter is merged into a select of this record's own id, so a
                    // result above 0 means the record falls within the condition.
                    string sqlsel = $"SELECT cislo_nonsubjektu FROM lcs.evidence WHERE cislo_nonsubjektu ={Format.ToSql(RecordNumber)}";
                    filter = new BigFilter(fp);
                    SqlParser.ApplyFiltersToSelect(ref sqlsel, ClassNumber, CisloTridy, filter);
                    if (SqlSelect.GetInt32(sqlsel) <= 0) continue;//pokud se nenachází, pak hledání pomocí filtru končí
                    _GetZakazkoveCeny(objekt, datum, out cena_jednotkova_pp, out cena_jednotkova_pp_nova);
                    Master.SetItem(0, "fakturacni_podminka", fp);
                    break;
                }
                _GetZakazkoveCeny(objekt, datum, out cena_jednotkova_pp, out cena_jednotkova_pp_nova);//pokud fakturační podmínka neexistuje, pak jen beru aktuální ceny
                break;
            }
            // pocet defaults to 1 when null. cena_jednotkova_pp acts as the measured price and
            // cena_jednotkova_pp_nova as the piece price. Example: piece 5, measured 2, mnozstvi
            // 10, pocet 2 gives (5 + 20) × 2 = 50.
            decimal mnozstvi = Master.GetItemDecimal(0, 12), pocet = Master.GetItemDecimal(0, 38, 1);
            cena_var = (cena_jednotkova_pp_nova + cena_jednotkova_pp * mnozstvi) * pocet;
            cena_var = Math.Round(cena_var, 4);
            if (Master.GetItemString(0, 40, "N").Equals("A"))
            {
                if (SqlSelect.GetAttributeString(CislaTrid.polozky, plan, "druh", Noris.Repo.Classes.AttributeTypes.Text) != "L")
                    cena_var = 0;
            }//pokud jde o opravu a jnejedná se o mino plán, pak cena_var =0
            // With the price lock on, the computed value is discarded and the stored cena_var must
            // already exist; cena_jednotkova is written in both cases.
            if (Master.GetItemString(0, "zamek_ceny", "N").Equals("A"))
            {
                if (Master.IsNull(0, "cena_var")) Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Při nastaveném zámku ceny musí být prodejní cena zadána!");
            }
            else
                DataContainer.SetItem(Master, 0, "cena_var", cena_var);
            DataContainer.SetItem(Master, 0, "cena_jednotkova", cena_jednotkova_pp);
        }

        /// <summary>
        /// Reads the measured and piece prices of one price-list row. The new prices are chosen
        /// only when datum_nove_ceny is set and strictly earlier than the order date, so a
        /// new-price date equal to the order date still gives the old prices. Only the first
        /// returned row is read.
        /// </summary>
        static void _GetZakazkoveCeny(int objekt, DateTime datum, out decimal cena_merna, out decimal cena_kusova)
        {
            string sql = $"select case when datum_nove_ceny is not null and datum_nove_ceny < {Format.ToSql(datum)} then nova_cena_merna " +
                $" else cena_merna " +
                $" end cena_merna, " +
                $"case when datum_nove_ceny is not null and datum_nove_ceny < {Format.ToSql(datum)} then nova_cena_kusova " +
                $"else cena_kusova " +
                $"end cena_kusova " +
                $" from lcs.zakazkovy_cenik_polozka_22 where cislo_objektu = {Format.ToSql(objekt)}";
            Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
            ds.Retrieve();
            cena_merna = ds.GetItemDecimal(0, "cena_merna");
            cena_kusova = ds.GetItemDecimal(0, "cena_kusova");
        }

        protected override void ResetAfter(ResetEventArgs e)
        {
            StaticResetAfter(Master, 0);
        }

        /// <summary>
        /// Defaults for a new row: today's date, billing, wage and expedition flags N, price lock
        /// off, and pocet 1, so the price formulas multiply by 1. Each column is set only when the
        /// datastore has it.
        /// </summary>
        public static void StaticResetAfter(Datastore ds, int row)
        {
            if (ds.Columns.Contains("datum"))         ds.SetItem(row, "datum", Noris.LCS.Base.Globals.GetDate());
            if (ds.Columns.Contains("vyuc_fak"))      ds.SetItem(row, "vyuc_fak", "N");
            if (ds.Columns.Contains("vyuc_mzdy"))     ds.SetItem(row, "vyuc_mzdy", "N");
            if (ds.Columns.Contains("expedice"))      ds.SetItem(row, "expedice", "N");
            if (ds.Columns.Contains("zamek_ceny"))    ds.SetItem(row, "zamek_ceny", "N");
            if (ds.Columns.Contains("pocet"))         ds.SetItem(row, "pocet", 1);
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            StaticItemChangedAfter(e);
        }

        /// <summary>
        /// A client edit to a row in state K without the price lock sets it back to N. This runs
        /// before the switch, so the cena_var case below can set K again for a typed price.
        /// </summary>
        public static void StaticItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.IsCalledFromClient && e.ActualDs.GetItemString(e.ActualRow, "vyuc_fak", "") == "K"
                && e.ActualDs.GetItemString(e.ActualRow, "zamek_ceny", "") == "N") e.ActualDs.SetItem(e.ActualRow, "vyuc_fak", "N");
            switch (e.ActualItem)
            {
                case "sirka":
                case "delka":
                    // Multiplies sirka and delka as nullable ints, so mnozstvi becomes null when
                    // either is empty; for example, 3 and 5 give 15.
                    e.ActualDs.DataContainer.SetItem(e.ActualDs, e.ActualRow, "mnozstvi", e.ActualDs.GetItem<int?>(e.ActualRow, "sirka") * e.ActualDs.GetItem<int?>(e.ActualRow, "delka"));
                    break;
                case "mnozstvi":                    
                case "pocet":
                    // A change of quantity or count refreshes cena_kalk at once; the selling price
                    // is not recalculated here.
                    PrepocetCenyKalk(e.ActualDs, e.ActualRow);
                    break;
                case "zamek_ceny":
                    // Turning the lock on sets state K; turning it off returns the state to N and
                    // clears cena_var.
                    if (e.NewValue == "A")
                    {
                        e.ActualDs.SetItem(e.ActualRow, "vyuc_fak", "K");
                    }
                    else
                    {
                        e.ActualDs.SetItem(e.ActualRow, "vyuc_fak", "N");
                        e.ActualDs.SetNull(e.ActualRow, "cena_var");                        
                    }
                    break;
                case "cena_var":
                    // A price typed by the client locks itself at once, so a later selling-price
                    // recalculation keeps that value instead of overwriting it.
                    if (e.IsCalledFromClient)
                    {
                        e.ActualDs.SetItem(e.ActualRow, "zamek_ceny", "A");
                        e.ActualDs.SetItem(e.ActualRow, "vyuc_fak", "K");
                    }
                    break;
            }
		}
		
		
		/// <summary>
		/// Guards the selling price before it changes: a client may not blank it, and records in
		/// state C, S or A refuse any change. The %0 in the message is filled with the display text
		/// of the state from the edit style.
		/// </summary>
		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			string stav;
			switch (e.ActualItem) 
            {
                case "cena_var":
                    if (e.IsCalledFromClient && string.IsNullOrEmpty(e.NewValue)) Message.Error("Cena prodejní musí být zadána!");
                    stav = Master.GetItemString(0, "vyuc_fak", "");
                    if (stav == "C" || stav == "S" || stav == "A") Message.ErrorWithContext(ClassNumber, FolderNumber, 
                        RecordNumber, "Nelze měnit prodejní cenu odváděcího dokladu se stavem fakturace %0.", Noris.Repo.EditStyles.GetDisplayValue("stav_fakturace_odvedeni_22", stav));
                    break;
			}
		}

		protected override void RelationFill(RelationFillEventArgs e)
		{
			StaticRelationFill(e);
		}

		/// <summary>
		/// Narrows the browse lists offered for relation columns. Steps are limited to the row's
		/// order when one is set. Items are limited to those linked to the row's pracoviste with
		/// stav A. Separace values are limited to those listed in the ten separace columns of the
		/// order's product.
		/// </summary>
		public static void StaticRelationFill(RelationFillEventArgs e)
		{
			switch(e.RelationData.RelationColumnName)
			{
				case "operace_postupu":
					int zakazka = e.ActualDs.GetItemInt32(e.ActualRow, "zakazka", 0);
					if (zakazka > 0) e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22936, "lcs.operace_postupu.zakazka", "=", zakazka);
                    break;
                case "polozka":
                    int pracoviste = e.ActualDs.GetItemInt32(e.ActualRow, "pracoviste", 0);
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22041, (RelationSide)RelationType.Child, "=", pracoviste);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");
                    break;
                case "separace":
                    int zakazkaId = e.ActualDs.GetItemInt32(e.ActualRow, "zakazka", 0);
                    string sql = "select cislo_nonsubjektu \r\n" +
                            "from lcs.separace_22 s join \r\n" +
                            "  (lcs.zakazky z join lcs.produkt_hlavicka p on p.cislo_subjektu = z.vyrobek) on s.cislo_nonsubjektu in (p.separace_1, p.separace_2, p.separace_3, p.separace_4, p.separace_5, p.separace_6, p.separace_7, p.separace_8, p.separace_9, p.separace_10)\r\n" +
                            "where z.cislo_subjektu = " + Format.ToSql(zakazkaId);
                    Int32Array resultArr;
                    // When the query returns no ids, 0 is added so the IN list is never empty.
                    if (SqlSelect.GetInt32Array(sql, out resultArr) == 0) resultArr.Add(0);
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0, 
                        "lcs.separace_22.cislo_nonsubjektu",
                        $"lcs.separace_22.cislo_nonsubjektu in ({Format.ToSql((object)resultArr)})");
                    break;
            }
		}
		
		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
		    StaticRelationChangedAfter(e);
		}

		public static void StaticRelationChangedAfter(RelationChangedEventArgs e)
        {
            switch(e.RelationData.RelationColumnName)
			{
				case "operace_postupu":
			        if (e.InsertMode)
	                {
                        // Fills zakazka (as a relation), pracoviste from the step's operace,
                        // kolo_etapy, oprava and opakovani from the chosen step and its stage.
                        // Nothing is copied unless exactly one row comes back.
                        string sql = "select op.zakazka, op.operace, ez.kolo_etapy, ez.oprava, ez.opakovani from lcs.operace_postupu op join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa where op.cislo_nonsubjektu="+Format.ToSql(e.NewValue);
                        Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
                        if (ds.Retrieve() == 1)
                        {
                            e.ActualDs.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zakazka", ds.GetItemInt32(0, "zakazka"));
                            e.ActualDs.SetItem(e.ActualRow, "pracoviste", ds.GetItemInt32(0, "operace"));
                            e.ActualDs.SetItem(e.ActualRow, "kolo_etapy", ds.GetItemInt32(0, "kolo_etapy"));
                            e.ActualDs.SetItem(e.ActualRow, "oprava", ds.GetItemString(0, "oprava"));
                            e.ActualDs.SetItem(e.ActualRow, "opakovani", ds.GetItemInt32(0, "opakovani"));
                        }
                    }
                    break;

                case "polozka":
                    PrenosPolozky(e);
                    break;

                case "pracoviste":
                    // Clears polozka, because the item browse is filtered by pracoviste in
                    // StaticRelationFill and the old item may not match the new value.
                    e.ActualDs.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "polozka", null);
                    break;
            }
		}

        /// <summary>
        /// Copies the item's attributes into the row when InsertMode is set and clears them
        /// otherwise. In both cases sirka, delka and mnozstvi are reset and pocet becomes 1.
        /// LogicProtect runs last, because the cells it opens depend on the values just set.
        /// </summary>
        public static void PrenosPolozky(RelationChangedEventArgs e)
        {
            if (e.InsertMode)
            {
                string sql = $"select top 1 jednotka, "+
                    $" plocha, "+
                    $" souctovat, "+
                    $" je_soucet, "+
                    $"cena_merna cena_merna_kalk, "+
                    $"cena_kusova cena_kusova_kalk, "+
                    $"mzdova_slozka, "+
                    $"fakturovat, "+
                    $"k_expedici " +                    
                    $"from lcs.polozky_hlavicka where cislo_subjektu={Format.ToSql(e.NewValue)}";
                DataRow row = VD.VD.SqlSelect_RetrieveDataRow(sql);
                if (e.ActualDs.Columns.Contains("jednotka")) e.ActualDs.SetItem(e.ActualRow, "jednotka", row["jednotka"]);
                if (e.ActualDs.Columns.Contains("plocha")) e.ActualDs.SetItem(e.ActualRow, "plocha", row["plocha"]);
                if (e.ActualDs.Columns.Contains("souctovat")) e.ActualDs.SetItem(e.ActualRow, "souctovat", row["souctovat"]);
                if (e.ActualDs.Columns.Contains("je_soucet")) e.ActualDs.SetItem(e.ActualRow, "je_soucet", row["je_soucet"]);
                if (e.ActualDs.Columns.Contains("mzdova_slozka")) e.ActualDs.SetItem(e.ActualRow, "mzdova_slozka", row["mzdova_slozka"]);
                if (e.ActualDs.Columns.Contains("cena_merna_kalk")) e.ActualDs.SetItem(e.ActualRow, "cena_merna_kalk", row["cena_merna_kalk"]);
                if (e.ActualDs.Columns.Contains("cena_kusova_kalk")) e.ActualDs.SetItem(e.ActualRow, "cena_kusova_kalk", row["cena_kusova_kalk"]);
                if (e.ActualDs.Columns.Contains("fakturovat")) e.ActualDs.SetItem(e.ActualRow, "fakturovat", row["fakturovat"]);
                if (e.ActualDs.Columns.Contains("expedice")) e.ActualDs.SetItem(e.ActualRow, "expedice", row["k_expedici"]);
                if (e.ActualDs.Columns.Contains("sirka")) e.ActualDs.SetNull(e.ActualRow, "sirka");
                if (e.ActualDs.Columns.Contains("delka")) e.ActualDs.SetNull(e.ActualRow, "delka");
                if (e.ActualDs.Columns.Contains("pocet")) e.ActualDs.SetItem(e.ActualRow, "pocet", 1);
                if (e.ActualDs.Columns.Contains("mnozstvi")) e.ActualDs.DataContainer.SetItem(e.ActualDs, e.ActualRow, "mnozstvi", null);
                if (row["je_soucet"].ToString() == "A")//kontrola zda položka není výměr -> zda je součtová
                {
                    // For a summing item, mnozstvi becomes the order's total of mnozstvi × pocet
                    // over records whose item has souctovat A; for example, records 10 × 2 and 5 ×
                    // 1 give 25.
                    int zakazka = e.ActualDs.GetItemInt32(e.ActualRow, "zakazka", 0);
                    sql = $"select sum(e.mnozstvi * e.pocet) from lcs.evidence e join lcs.polozky_hlavicka p on e.polozka = p.cislo_subjektu where p.souctovat ='A' and e.zakazka = {Format.ToSql(zakazka)}";
                    decimal mnozstvi = SqlSelect.GetDecimal(sql);                    
                    if (e.ActualDs.Columns.Contains("mnozstvi")) e.ActualDs.SetItem(e.ActualRow, "mnozstvi", mnozstvi);
                }
                // Runs after jednotka is copied, so an item whose unit is the literal Měna gets
                // the customer's currency code.
                SetKodMenyZakaznika(e.ActualDs, e.ActualRow);
            }
            else
            {
                if (e.ActualDs.Columns.Contains("jednotka")) e.ActualDs.SetNull(e.ActualRow, "jednotka");
                if (e.ActualDs.Columns.Contains("plocha")) e.ActualDs.SetNull(e.ActualRow, "plocha");
                if (e.ActualDs.Columns.Contains("souctovat")) e.ActualDs.SetNull(e.ActualRow, "souctovat");
                if (e.ActualDs.Columns.Contains("je_soucet")) e.ActualDs.SetNull(e.ActualRow, "je_soucet");
                if (e.ActualDs.Columns.Contains("mzdova_slozka")) e.ActualDs.SetNull(e.ActualRow, "mzdova_slozka");
                if (e.ActualDs.Columns.Contains("fakturovat")) e.ActualDs.SetNull(e.ActualRow, "fakturovat");
                if (e.ActualDs.Columns.Contains("expedice")) e.ActualDs.SetItem(e.ActualRow, "expedice", "N");
                if (e.ActualDs.Columns.Contains("sirka")) e.ActualDs.SetNull(e.ActualRow, "sirka");
                if (e.ActualDs.Columns.Contains("delka")) e.ActualDs.SetNull(e.ActualRow, "delka");
                if (e.ActualDs.Columns.Contains("mnozstvi")) e.ActualDs.SetNull(e.ActualRow, "mnozstvi");
                if (e.ActualDs.Columns.Contains("pocet")) e.ActualDs.SetItem(e.ActualRow, "pocet", 1);
            }
            LogicProtect(e.ActualDs, e.ActualRow);
        }

        /// <summary>
        /// Applies the per-row substitution to every row of the datastore.
        /// </summary>
        public static void SetKodMenyZakaznika(Datastore ds)
        {
            for (int row = 0; row < ds.Rows.Count; row++)
            {
                SetKodMenyZakaznika(ds, row);
            }
        }

        /// <summary>
        /// Replaces a jednotka of Měna with the currency code of the order's customer; rows without
        /// an order or customer keep it.
        /// </summary>
        public static void SetKodMenyZakaznika(Datastore ds, int row)
        {
            if (ds.Columns.Contains("jednotka") && ds.GetItemString(row, "jednotka", string.Empty).Equals("Měna"))
            {
                int zakazka = ds.GetItemInt32(row, "zakazka", 0);
                if (zakazka > 0)
                {
                    int zakaznik = SqlSelect.GetAttributeInt32(VD.CislaTrid.Zakazky, zakazka, "zakaznik", false, 0);
                    if (zakaznik > 0)
                    {

                        // If the row was Unchanged before the substitution, AcceptChanges restores
                        // that state, so the replaced unit does not leave the row marked as
                        // modified.
                        DataRowState rowState = ds.Rows[row].RowState;
                        ds.SetItem(row, "jednotka", Noris.Cyvelin.Srv.Globals.GetKodMenyZakaznika(zakaznik));
                        if (rowState == DataRowState.Unchanged) ds.Rows[row].AcceptChanges();
                        
                    }
                }
            }
        }

        /// <summary>
        /// Sets which cells of a row are editable. Billing states C, S or A call ProtectRow with
        /// only expedice listed, and a row already transferred to wages lists expedice, zamek_ceny
        /// and cena_var.
        /// </summary>
        public static void LogicProtect(Datastore ds, int row)
        {
            string stavFakturace = string.Empty;
            if (ds.Columns.Contains("vyuc_fak")) stavFakturace = ds.GetItemString(row, "vyuc_fak", string.Empty);
            if (stavFakturace == "C" || stavFakturace == "S" || stavFakturace == "A")
            {
                Noris.Cyvelin.Srv.Globals.ProtectRow(ds, row, new StringArray(new string[] { "expedice" }), false);
            }
            else if (ds.Columns.Contains("vyuc_mzdy") && ds.GetItemString(row, "vyuc_mzdy") == "A")
            {
                Noris.Cyvelin.Srv.Globals.ProtectRow(ds, row, new StringArray(new string[] { "expedice", "zamek_ceny", "cena_var" }), false);
            }
            else
            {
                // Otherwise the dimension cells follow the item. No measured price locks sirka,
                // delka and mnozstvi. An item with plocha A opens sirka and delka and locks
                // mnozstvi, which StaticItemChangedAfter computes from them. Any other item opens
                // only mnozstvi.
                if (ds.Columns.Contains("cena_merna_kalk") && ds.IsNull(row, "cena_merna_kalk"))
                {
                    ds.Form.CellProtect(row, "sirka", true);
                    ds.Form.CellProtect(row, "delka", true);
                    ds.Form.CellProtect(row, "mnozstvi", true);
                }
                else if (ds.Columns.Contains("plocha") && ds.GetItemString(row, "plocha", "N") == "A")
                {
                    ds.Form.CellProtect(row, "sirka", false);
                    ds.Form.CellProtect(row, "delka", false);
                    ds.Form.CellProtect(row, "mnozstvi", true);
                }
                else
                {
                    ds.Form.CellProtect(row, "sirka", true);
                    ds.Form.CellProtect(row, "delka", true);
                    ds.Form.CellProtect(row, "mnozstvi", false);
                }
                // pocet can be edited only when the item has a piece price.
                if (ds.Columns.Contains("cena_kusova_kalk") && ds.IsNull(row, "cena_kusova_kalk")) ds.Form.CellProtect(row, "pocet", true);
                else ds.Form.CellProtect(row, "pocet", false);
            }
        }
    }
}
