/*
 * Builds a comparison grid for the record in _Zakazka: one row per billing group with two summed
 * prices, an optional 'Sleva' row and a 'Celkem' total row, with the first price cell colored by
 * ZakazkyInst.PorovnejCeny. The constructor stores the number and template, InitDynamicPage binds
 * the "browse" datastore and loads it, and the refresh button reloads it. Double-clicking a price
 * opens a browse filtered to the rows behind that sum. The OK button marks the record checked only
 * after the calculation and tolerance checks pass or the user confirms.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;
using Noris.Kernel;

namespace Noris.Cyvelin.Synebex
{
    class DPkontrola : NrsDynamicPage
    {
        int _Zakazka;
        /// <summary>
        /// Assigned only in InitDynamicPage, so _NactiPrehled must not run before that call.
        /// </summary>
        Datastore _Prehled;

        private void _NactiPrehled()
        {
            // This method runs at init and on every refresh, so the datastore is reset and
            // refilled each time.
            _Prehled.Reset();
            // Concatenated as a literal 0, which gives the discount row a zero cena_zakazka.
            Int32 sIntNula = 0;
            // The first branch gives one row per billing group (poradi 0): evidence cena_var and
            // predkalkulace_polozka cena are summed over items whose header has kontrola 'A' and
            // that group, and groups where both sums are zero are dropped. The second branch adds
            // a 'Sleva' row (sf 0, poradi 1) only when the header discount is non-zero. For
            // example, sleva 5 on cena_celk 2000 gives -100. Ordering by columns 2 then 3 lists
            // groups by name and puts the discount row last.
            String sSqlCeny = @"select sf.cislo_subjektu as sf, 0 poradi, s.nazev_subjektu as skupina_fakturace
, (select isnull(SUM(e.cena_var),0) from lcs.evidence e " +
" join lcs.polozky_hlavicka ph on ph.cislo_subjektu = e.polozka and ph.skupina_fakturace = sf.cislo_subjektu and ph.kontrola = 'A' " +
" where e.zakazka = z.cislo_subjektu) as cena_zakazka "
+ ", (select isnull(SUM(pp.cena),0) from lcs.predkalkulace_polozka pp "
+ " join lcs.polozky_hlavicka ph on ph.cislo_subjektu = pp.polozka and ph.skupina_fakturace = sf.cislo_subjektu and ph.kontrola = 'A' " +
" where pp.cislo_subjektu = z.predkalkulace) as cena_predkalkulace " +
" FROM lcs.skupiny_fakt sf join lcs.zakazky z on 1=1 " +
" left outer join lcs.subjekty s on s.cislo_subjektu = sf.cislo_subjektu where z.cislo_subjektu =" + Format.ToSql(_Zakazka) +
" and ( (select isnull(SUM(e.cena_var),0) from lcs.evidence e " +
" join lcs.polozky_hlavicka ph on ph.cislo_subjektu = e.polozka and ph.skupina_fakturace = sf.cislo_subjektu and ph.kontrola = 'A' " +
" where e.zakazka = z.cislo_subjektu)>0 " +
" or (select isnull(SUM(pp.cena),0) from lcs.predkalkulace_polozka pp " +
" join lcs.polozky_hlavicka ph on ph.cislo_subjektu = pp.polozka and ph.skupina_fakturace = sf.cislo_subjektu and ph.kontrola = 'A' " +
" where pp.cislo_subjektu = z.predkalkulace)>0 ) " +
" union all select 0, 1, 'Sleva', " + sIntNula + ", " +
" -0.01 * ph.sleva * ph.cena_celk " +
" from lcs.zakazky z join lcs.predkalkulace_hlavicka ph on z.predkalkulace = ph.cislo_subjektu " +
" where isnull(ph.sleva,0.0) <> 0.0 and z.cislo_subjektu = " + Format.ToSql(_Zakazka) + " order by 2, 3";
            
            _Prehled.SetSqlSelect(sSqlCeny);
            _Prehled.Retrieve();
            // The total is added after the query, so the discount row is included in its sums. For
            // example, groups at 500 and 300 plus a -100 discount give a cena_predkalkulace of
            // 700.
            DataRow drPocatek = _Prehled.NewRow();
            drPocatek["skupina_fakturace"] = "Celkem";
            drPocatek["cena_zakazka"] = _Prehled.Compute("Sum(cena_zakazka)", "");
            drPocatek["cena_predkalkulace"] = _Prehled.Compute("Sum(cena_predkalkulace)", "");
            _Prehled.Rows.Add(drPocatek);

            // The total row is included in the loop. A result of 1 colors the cell red, -1 colors
            // it blue, and any other value leaves it unchanged.
            for (int i = 0; i < _Prehled.Rows.Count;i++ )
            {
                int iEval = ZakazkyInst.PorovnejCeny(_Prehled.GetItemDecimal(i, "cena_zakazka"), _Prehled.GetItemDecimal(i, "cena_predkalkulace"));
                if (iEval == 1)
                    _Prehled.Form.CellFontAndColor(i, "cena_zakazka", Noris.UI.NrsFontColor.Red);
                else if (iEval == -1)
                    _Prehled.Form.CellFontAndColor(i, "cena_zakazka", Noris.UI.NrsFontColor.Blue);

            }
            // Accepts the in-memory changes, so the appended total row is held as unchanged data.
            _Prehled.AcceptChanges();
            

        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            _Prehled = (Datastore)DataContainer.Datastores["browse"];
            _Prehled.DataContainer = DataContainer;
            _NactiPrehled();

        }

        public override void SetControlParams(Noris.UI.NrsDynPageControl DPC)
        {
            Noris.UI.DataForm df = (Noris.UI.DataForm)DPC;
            df.IsClientRowFilter = false;
            df.IsClientRowFilterVisible = false;
            df.RowSelectStandard = false;
        }

        public DPkontrola(int zakazka)
        {
            Template = "/app/cyvelin/synebex/forms/w_kontrola_predkalkulace";
            _Zakazka = zakazka;
        }

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "aktualizovat":
                    _NactiPrehled();
                    break;
                // If any check fails, the page stays open. An error stops the process outright,
                // and answering No to the question also leaves the record unmarked.
                case "ok":
                    if (!ZakazkyInst.Zkalkulovano(_Zakazka))
                    {
                        Message.Error("K zakázce existují nezkalkulovaná odvedení operací!" );
                        break;
                    }
                    if (!ZakazkyInst.OdvedeniVToleranci(_Zakazka))
                    {
                        ModalWindows.AskData pAsk = new ModalWindows.AskData();
                        pAsk.Text = "Cena zakázky není v toleranci ceny předkalkulace. Opravdu si přejete kontrolu potvrdit?";
                        pAsk.ButtonType = ModalWindows.ButtonTypes.YesNo;
                        pAsk.Title = "Potvrzení kontroly";
                        if (ModalWindows.Ask(pAsk) == ModalWindows.AskResult.No)
                            break;
                    }
                    
                    ZakazkyInst.OznacOdvedeniZaZkontrolovane(_Zakazka);
                    Close();
                    break;
                // Closes without marking anything.
                case "cancel":
                    Message.Warning("Kontrola nebyla potvrzena.");
                    Close();
                    break;
            }
        }

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e)
        {
            if (e.ActualItem == "cena_zakazka" || e.ActualItem == "cena_predkalkulace")
            {
                BigFilter bfFilter = new BigFilter();
                OpenBrowseData pODB = new OpenBrowseData();
                int iSF = _Prehled.GetItemInt32(e.ActualRow, "sf");
                // The discount row has sf 0, so it opens nothing.
                if (iSF > 0)
                {
                    if (e.ActualItem == "cena_zakazka")
                    {
                        // This mirrors the first subquery: evidence rows whose item header is in
                        // group iSF and whose zakazka is _Zakazka.
                        pODB.ClassNumber = 22018;
                        pODB.TemplateNumber = 22288;
                        bfFilter.Reset(pODB.ClassNumber);
                        int dwr = bfFilter.NewRelation(22016, 22060, "lcs.evidence.polozka", RelationSide.Detail);
                        bfFilter.AddFilterRelation(dwr, 22015, "lcs.polozky_hlavicka.skupina_fakturace", "=", iSF);

                        bfFilter.AddFilterRelation(0, 22053, "lcs.evidence.zakazka", "=", _Zakazka);
                    }
                    else
                    {
                        pODB.ClassNumber = 22005;
                        pODB.TemplateNumber = 22287;
                        // This mirrors the second subquery: items of the record's predkalkulace
                        // whose header is in group iSF.
                        Int32 iPKL = SqlSelect.GetAttributeInt32(22017, _Zakazka, "predkalkulace");
                        bfFilter.Reset(22005);
                        int dwr = bfFilter.NewRelation(22016, 22106, "lcs.predkalkulace_polozka.polozka", RelationSide.Detail);
                        bfFilter.AddFilterRelation(dwr, 22015, "lcs.polozky_hlavicka.skupina_fakturace", "=", iSF);
                        bfFilter.AddFilterAttribute(0, "lcs.subjekty.cislo_subjektu", "=", iPKL);
                    }
                    pODB.BigFilter = bfFilter;
                    Windows.OpenBrowse(pODB);
                
                }
            }
        }
    }
}
