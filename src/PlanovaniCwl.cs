/*
 * Takes over, reassigns, finishes and queues a single production order for a worker, then
 * reschedules every pending order of the affected branch. Init, SetParams, CheckParams and
 * RelationFill check and prefill the dialog for the one selected record. The public actions
 * prevzeti, odebrani, ukonceni and zaplanuj each call _KontrolaPlanovani to load the order and
 * decide whether its current operation is planned. Each then changes stav_plan and hands the order
 * to _Ulozit_Preplanovat. That method saves the order and its tracking record in one transaction
 * and then runs the older group-based rescheduler or the newer experience-based one, picked by
 * configuration. Both reschedulers keep, per worker, the time that worker's last assigned order
 * ends, and move it forward as orders are assigned in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.LCS.Base;
using Noris.LCS.MIS;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Funkce pro převzetí, odebrání a ukončení zakázky pracovníkem a pro plánování zakázek na pracovníky.
    /// </summary>
    public class PlanovaniCwl : NrsCowley
    {
        /// <summary>
        /// Gates the progress messages of _PreplanujEtapuNove. As initialised here, every candidate
        /// test and decision there is reported as an Info message.
        /// </summary>
        private bool _DetailLog = true;
        /// <summary>
        /// Look-back window in days used by _PracovniciSledovani when counting a worker's past
        /// tracking records for a tiskarna. 180 is only the initial value; Init replaces it from
        /// the folder configuration item historie_pro_plan, passing 180 as the default.
        /// </summary>
        private int _PocetDni = 180;

        /// <summary>
        /// Inicializace funkcí.
        /// </summary>
        /// <param name="e"></param>
        protected override void Init(InitEventArgs e)
        {
            // Read before any action runs, so the reschedulers of this instance use the configured
            // window.
            _PocetDni = Noris.Cyvelin.Srv.Globals.GetConfigurationItem<int>(this.FolderNumber, "historie_pro_plan", 180);
            // Every event and action below reads RecordNumbers[0], so exactly one selected record
            // is required.
            if (this.RecordNumbers.Count != 1)
                Message.Error("Funkci lze spouštět pouze pro jednu zakázku.");
            int zakazka = this.RecordNumbers[0];

            // Only orders in the VeVyrobe state may be processed. KontrolaPovolenychStavu checks
            // the selected record against this one-element list.
            StavZakazky[] stavyZakazky = new StavZakazky[] { StavZakazky.VeVyrobe };
            ZakazkyInst.KontrolaPovolenychStavu(stavyZakazky, this.RecordNumbers[0]);

            if (Action == "ukonceni")
            {
                // Finishing needs stav_plan P, the value prevzeti writes when the order is taken
                // over. H (finished), C, Z and any other value are refused here, before the dialog
                // opens.
                string stavPlan = SqlSelect.GetAttributeString(RecordNumbersClassNumber, zakazka, "stav_plan", false);
                if (stavPlan != "P")
                {
                    Message.ErrorWithContext(RecordNumbersClassNumber, 0, RecordNumbers[0], "Zakázka není převzata!");
                }
            }
        }       

        /// <summary>
        /// Nastavení default parametrů pro dialog sledování.
        /// </summary>
        /// <param name="e"></param>
        protected override void SetParams(SetParamsEventArgs e)
        {
            if (Action == "ukonceni")
            {
                int zakazka = this.RecordNumbers[0];
                // Returns 0 when the order has no open tracking record for its stored worker and
                // current operation; then the dialog keeps its own default.
                int sledovani = _NajdiNeukonceneSledovani(zakazka);
                if (sledovani > 0)
                {
                    // The oprava flag comes from the open tracking record, where
                    // _Ulozit_Preplanovat copied it at takeover. Prefilling it lets CheckParams
                    // enforce the removal rule for corrections.
                    string oprava = SqlSelect.GetAttributeString(22302, sledovani, "oprava", false, "N");
                    if (oprava == "A")
                        Params.SetItem<string>(0, "oprava", "A");
                }
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Action == "ukonceni")
            {
                // When a correction (oprava A) is finished with a positive pocet_bodu, an odebrat
                // tracking record must be chosen. ukonceni later links that record to the closed
                // one through relation 23239.
                if (Params.GetItemInt32(0, "pocet_bodu", 0) > 0 && Params.GetItemString(0, "oprava", "N") == "A" && Params.GetItemInt32(0, "odebrat", 0) == 0)
                {
                    Message.Error("Při opravě musí být zadáno sledování pro odebrání bodů.");
                }                
            }
        }

        /// <summary>
        /// Filtr ve vyhledávání sledování pro odebrání bodů.
        /// </summary>
        /// <param name="e"></param>
        protected override void RelationFill(RelationFillEventArgs e)
        {
            // Limits the lookup for the odebrat parameter to tracking records of the same
            // operace_postupu as the open record, and excludes the open record itself. With no
            // open record the lookup is left unfiltered.
            if (Action == "ukonceni")
            {
                int zakazka = this.RecordNumbers[0];
                int sledovani = _NajdiNeukonceneSledovani(zakazka);
                if (sledovani > 0)
                {
                    int operace = SqlSelect.GetAttributeInt32(22302, sledovani, "operace_postupu", false, 0);
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22963, "lcs.sledovani_22.operace_postupu", "=", operace);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sledovani_22.cislo_nonsubjektu", "<>", sledovani);
                }
            }
        }


        /// <summary>
        /// Akce vyvolaná ze záložky Sledování zakázky výdeje pracovníkem. 
        /// </summary>
        public void odebrani()
        {
            // Shares all logic with prevzeti. The Action value makes prevzeti accept an order
            // already in state P and take the new worker from the dialog parameters.
            prevzeti();
        }

        /// <summary>
        /// Akce vyvolaná ze sledovací stránky. Převzetí/zamčení zakázky pracovníkem nebo leaderem. 
        /// </summary>
        public void prevzeti()
        {
            int etapa;
            int expozitura;
            int planovaciExpozitura;
            bool planovani;
            // Loads the order and reports whether its current operation is planned. When it is
            // not, etapa, expozitura and planovaciExpozitura stay 0, which later skips
            // rescheduling.
            ZakazkyInst zakazkaInst = _KontrolaPlanovani(out etapa, out expozitura, out planovaciExpozitura, out planovani);            
            string stavPlan = zakazkaInst.Master.GetItemString(0, "stav_plan");
            // H blocks both actions; P blocks only prevzeti, so odebrani can move an order that is
            // already taken to another worker.
            if (stavPlan == "H" || (stavPlan == "P" && Action == "prevzeti"))
            {
                Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Zakázka již byla převzata nebo ukončena!");
            }
            // P is the state Init requires for ukonceni. The start-time query below and both
            // reschedulers count P orders as time already occupying a worker.
            zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "stav_plan", "P");
            if (planovani)
            {
                // zamek A locks the order to its worker, so if the order is rescheduled later,
                // both reschedulers keep that worker instead of searching for one.
                zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "zamek", "A");
                // Both plan dates are derived from this length, so zero is rejected before any
                // calendar work.
                decimal delkaPlanu = zakazkaInst.Master.GetItemDecimal(0, "delka_planu", decimal.Zero);
                if (delkaPlanu==decimal.Zero)
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Zakázka má chybně nastavenu délku plánu!");
                int pracovnik = zakazkaInst.Master.GetItemInt32(0, "pracovnik", 0);
                // Checks the worker stored on the order. This happens before odebrani replaces
                // that worker with the parameter value just below.
                if (pracovnik == 0)
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Zakázka nemá vyplněna pracovníka pro zaplánování!");
                if (Action == "odebrani")
                {
                    pracovnik = Params.GetItemInt32(0, "pracovnik");
                    zakazkaInst.DataContainer.SetRelation(zakazkaInst.Master, 0, "pracovnik", pracovnik);
                }
                // The coefficient scales the plan length and defaults to 1. The calendar defaults
                // to 1 when the worker has none set.
                decimal koeficient = SqlSelect.GetAttributeDecimal(22037, pracovnik, "koeficient", false, decimal.One);
                int kalendar = SqlSelect.GetAttributeInt32(22037, pracovnik, "kalendar", false, 1);
                // The new slot queues after the latest konec_plan among the worker's taken (P)
                // orders. When the query gives no value, the current date passed as default is
                // used.
                string sql = "select max(z.konec_plan) from lcs.zakazky z where z.cislo_poradace = 22017 and z.stav_plan = 'P' and z.pracovnik = " + Format.ToSql(pracovnik);
                DateTime datumZacatek = SqlSelect.GetDateTime(sql, Noris.LCS.Base.Globals.GetDate());
                // A past end is raised to now, so the slot never starts before the current date.
                if (datumZacatek < Noris.LCS.Base.Globals.GetDate())
                    datumZacatek = Noris.LCS.Base.Globals.GetDate(); 
                // Offset 0 asks the worker's calendar only for the next usable start from
                // datumZacatek. A null result is reported as no free working time.
                DateTime? datumZac = PlanovaciKalInst.f_get_next_datetime(kalendar, datumZacatek, 0);
                if (!datumZac.HasValue) Message.ErrorWithContext(0, 0, pracovnik, "Pro pracovníka se nenalezla volná pracovní doba.");
                // The offset is plan length × coefficient × 3600. For example, delka_planu 2.5 and
                // koeficient 1.2 give 3 × 3600 = 10800, counted in the worker's calendar from
                // datumZac.
                DateTime? datumKonec = PlanovaciKalInst.f_get_next_datetime(kalendar, datumZac.Value, Convert.ToDouble((delkaPlanu * koeficient) * 3600));
                if (!datumKonec.HasValue) Message.ErrorWithContext(0, 0, pracovnik, "Pro pracovníka se nenalezla volná pracovní doba.");
                zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "zac_plan", datumZac);
                zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "konec_plan", datumKonec);
            }
            else
            {
                //Neplánovaná operace: zakázku převezme přihlášený uživatel
                zakazkaInst.DataContainer.SetRelation(zakazkaInst.Master, 0, "pracovnik", gCache.UserNumber);
            }
            // For an unplanned operation the three numbers are 0, so only the order and its
            // tracking record are written and nothing is rescheduled.
            _Ulozit_Preplanovat(zakazkaInst, etapa, expozitura, planovaciExpozitura);
        }

        /// <summary>
        /// Akce vyvolaná ze sledovací stránky. Ukončení práce pracovníkem. 
        /// </summary>
        public void ukonceni()
        {
            int etapa;
            int expozitura;
            int planovaciExpozitura;
            bool planovani;
            ZakazkyInst zakazkaInst = _KontrolaPlanovani(out etapa, out expozitura, out planovaciExpozitura, out planovani);            
            // H marks the order finished. _Ulozit_Preplanovat then requires and closes the open
            // tracking record and reschedules the branch. The finished order no longer counts as P
            // in the worker queries, so its time is no longer treated as occupied.
            zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "stav_plan", "H");
            _Ulozit_Preplanovat(zakazkaInst, etapa, expozitura, planovaciExpozitura);
        }

        /// <summary>
        /// Akce vyvolaná ze sledovací stránky. Zaplánování další etapy. 
        /// </summary>
        public void zaplanuj()
        {
            int etapa;
            int expozitura;
            int planovaciExpozitura;
            bool planovani;
            ZakazkyInst zakazkaInst = _KontrolaPlanovani(out etapa, out expozitura, out planovaciExpozitura, out planovani);            
            // Queuing makes sense only for planned operations, because rescheduling needs the
            // branch numbers found by _KontrolaPlanovani.
            if (planovani)
            {
                string stavPlan = zakazkaInst.Master.GetItemString(0, "stav_plan");
                // Taken (P) or finished (H) orders may not be queued again; such orders keep their
                // current plan.
                if (stavPlan == "H" || stavPlan == "P")
                {
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Zakázka již byla převzata nebo ukončena!");
                }
                // C places the order in the set that both reschedulers select together with Z. No
                // tracking record is written for this action.
                zakazkaInst.DataContainer.SetItem(zakazkaInst.Master, 0, "stav_plan", "C");
                _Ulozit_Preplanovat(zakazkaInst, etapa, expozitura, planovaciExpozitura);
            }
            else
            {
                Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Aktuální operace nebo expozitura není plánovaná.");
            }
        }

        /// <summary>
        /// Kontrola stavu plánování zakázky.
        /// </summary>
        /// <returns></returns>
        private ZakazkyInst _KontrolaPlanovani(out int etapa, out int expozitura, out int planovaci_expozitura, out bool planovani)
        {
            // Callers rely on these zeros when the operation turns out unplanned. planovani starts
            // true and is cleared by the checks below.
            etapa = 0;
            expozitura = 0;
            planovaci_expozitura = 0;
            planovani = true;
            // The order is loaded through the class this function runs on. The Master row of the
            // returned instance is what all actions change and save.
            ZakazkyInst zakazkaInst = (ZakazkyInst)NrsInstance.GetInstance(ClassNumber);
            zakazkaInst.Retrieve(RecordNumbers[0]);
            int operace_postupu = zakazkaInst.Master.GetItemInt32(0, "aktualni_operace");            
            // Returns one row for the current operation. pracoviste.planovani tells whether its
            // workplace is planned. The LEFT JOIN on relation 22951 yields cislo_subjektu only
            // when the stage and the branch are linked. planovaci_expozitura falls back to the
            // stage's own branch when the branch has no planning branch of its own.
            string sql = "SELECT p.planovani, ez.vyrobni_etapa, ez.expozitura, vs.cislo_subjektu, isnull(uda.planovaci_expozitura, ez.expozitura) planovaci_expozitura\r\n" +
                         "FROM lcs.operace_postupu op\r\nJOIN lcs.pracoviste p ON p.cislo_subjektu = op.operace\r\n" +
                         "JOIN lcs.etapa_zakazky ez ON ez.cislo_nonsubjektu = op.etapa\r\nLEFT OUTER JOIN lcs.uda_expozitura_vlastni uda ON uda.cislo_subjektu = ez.expozitura\r\n" +
                         "LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 22951 " +
                            "and vs.cislo_subjektu = ez.vyrobni_etapa and vs.cislo_vztaz_subjektu=ez.expozitura\r\n" +
                         "where op.cislo_nonsubjektu = " + Format.ToSql(operace_postupu);
            DataRow drOper = VD.VD.SqlSelect_RetrieveDataRow(sql);            
            // Both conditions are needed: planovani equal to A and an existing link row. For
            // example, a planned workplace whose stage is not linked to the branch reads
            // cislo_subjektu as 0 and is treated as unplanned.
            if ("A" != Datastore.GetItemString(drOper, "planovani", ""))
                planovani = false;
            else if (Datastore.GetItemInt32(drOper, "cislo_subjektu", 0) == 0)
                planovani = false;
            if (planovani)
            {
                etapa = Datastore.GetItemInt32(drOper, "vyrobni_etapa", 0);
                expozitura = Datastore.GetItemInt32(drOper, "expozitura", 0);
                planovaci_expozitura = Datastore.GetItemInt32(drOper, "planovaci_expozitura", 0);
                // Kategorie is required only for planned operations, since both reschedulers
                // compare it with worker categories.
                if (zakazkaInst.Master.IsNull(0, "kategorie"))
                {
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Není vyplněna kategorie zakázky!");
                }                
            }
            return zakazkaInst;
        }

        /// <summary>
        /// Uložení zakázky a sledování, přeplánování expozitury.
        /// </summary>
        /// <param name="zakazkaInst"></param>
        private void _Ulozit_Preplanovat(ZakazkyInst zakazkaInst, int etapa, int expozitura, int planovaci_expozitura)
        {
            try
            {
                // Order, tracking record and rescheduling share this transaction. SetComplete is
                // reached only if no step before it threw.
                DbTransaction.Current.Begin();
                // Looked up with the worker and current operation held by zakazkaInst, before
                // anything is saved.
                int sledovani = _NajdiNeukonceneSledovani(zakazkaInst);
                // A takeover must not open a second record for the same worker, order and
                // operation. Finishing needs an open record to close.
                if ((Action.Equals("odebrani") || Action.Equals("prevzeti")) && sledovani > 0)
                {
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Pro aktuální operaci a pracovníka již existuje neukončený záznam sledování!");
                }
                if (Action.Equals("ukonceni") && sledovani == 0)
                {
                    Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, "Pro aktuální operaci a pracovníka neexistuje neukončený záznam sledování!");
                }

                // The order is written before the tracking record and the rescheduling. As a
                // result, the rescheduler queries already see its new stav_plan.
                zakazkaInst.Update();

                // zaplanuj changes only the plan state; the other three actions also write a
                // tracking record.
                if (!Action.Equals("zaplanuj"))
                {
                    // Disposed at the end of the block, after its Update.
                    using (SledovaniInst sledovaniInst = (SledovaniInst)NrsInstance.GetInstance(22302, 22233))
                    {
                        // With no open record, Reset starts a new one. Otherwise the open record
                        // is loaded, which for ukonceni is the one being closed.
                        if (sledovani == 0)
                            sledovaniInst.Reset();
                        else
                            sledovaniInst.Retrieve(sledovani);
                        if (Action.Equals("odebrani") || Action.Equals("prevzeti"))
                        {
                            // The tracking record copies the order's plan fields as prevzeti just
                            // set them, together with the takeover date, order, worker and
                            // operation.
                            sledovaniInst.Master.SetItem<DateTime>(0, "datum_prevzeti", Noris.LCS.Base.Globals.GetDate());
                            sledovaniInst.Master.SetItem<DateTime?>(0, "datum_etapa", zakazkaInst.Master.GetItem<DateTime?>(0, "datum_etapa"));
                            sledovaniInst.Master.SetItem<int?>(0, "kategorie", zakazkaInst.Master.GetItem<int?>(0, "kategorie"));
                            sledovaniInst.Master.SetItem<decimal?>(0, "delka_planu", zakazkaInst.Master.GetItem<decimal?>(0, "delka_planu"));
                            sledovaniInst.Master.SetItem<DateTime?>(0, "zac_plan", zakazkaInst.Master.GetItem<DateTime?>(0, "zac_plan"));
                            sledovaniInst.Master.SetItem<DateTime?>(0, "konec_plan", zakazkaInst.Master.GetItem<DateTime?>(0, "konec_plan"));
                            sledovaniInst.DataContainer.SetRelation(sledovaniInst.Master, 0, "zakazka", zakazkaInst.RecordNumber);
                            sledovaniInst.DataContainer.SetRelation(sledovaniInst.Master, 0, "pracovnik", zakazkaInst.Master.GetItem<int?>(0, "pracovnik"));
                            // tiskarna falls back to zakaznik when it is 0. _PracovniciSledovani
                            // later counts tracking records by this value to rate a worker's
                            // experience with it.
                            int tiskarna = zakazkaInst.Master.GetItemInt32(0, "tiskarna", 0);
                            if (tiskarna==0)
                                tiskarna = zakazkaInst.Master.GetItemInt32(0, "zakaznik", 0);
                            sledovaniInst.DataContainer.SetRelation(sledovaniInst.Master, 0, "tiskarna", tiskarna);
                            int operace_postupu = zakazkaInst.Master.GetItemInt32(0, "aktualni_operace");
                            sledovaniInst.DataContainer.SetRelation(sledovaniInst.Master, 0, "operace_postupu", operace_postupu);
                            // The operation's etapa attribute is used as the key for reading
                            // opakovani, kolo_etapy (default 1) and oprava (default N). The oprava
                            // copied here is what SetParams later reads back for the finishing
                            // dialog.
                            int operaceSmlouvanaVDvouStupni = Noris.Srv.SqlSelect.GetAttributeInt32(22296, operace_postupu, "etapa", false);
                            sledovaniInst.Master.SetItem<int>(0, "opakovani", Noris.Srv.SqlSelect.GetAttributeInt32(22295, operaceSmlouvanaVDvouStupni, "opakovani", false));
                            sledovaniInst.Master.SetItem<int>(0, "kolo_etapy", Noris.Srv.SqlSelect.GetAttributeInt32(22295, operaceSmlouvanaVDvouStupni, "kolo_etapy", false, 1));
                            sledovaniInst.Master.SetItem<string>(0, "oprava", Noris.Srv.SqlSelect.GetAttributeString(22295, operaceSmlouvanaVDvouStupni, "oprava", false, "N"));
                        }
                        else if (Action.Equals("ukonceni"))
                        {
                            // datum_ukonceni closes the record, so _NajdiNeukonceneSledovani no
                            // longer finds it. The awarded pocet_bodu is stored with it.
                            sledovaniInst.Master.SetItem<DateTime>(0, "datum_ukonceni", Noris.LCS.Base.Globals.GetDate());
                            sledovaniInst.Master.SetItem<int>(0, "pocet_bodu", Params.GetItemInt32(0, "pocet_bodu"));
                            // A positive odebrat links the chosen record on side A of relation
                            // 23239. CheckParams made this choice mandatory for corrections with
                            // points.
                            if (Params.GetItemInt32(0, "odebrat", 0) > 0)
                                sledovaniInst.MasterRelations.AddRelation(23239, Params.GetItemInt32(0, "odebrat", 0), RelationSide.A);
                        }
                        sledovaniInst.Update();
                    }
                }
                // expozitura is nonzero only for planned operations. planovaci_algoritmus N
                // selects the newer rescheduler on the planning branch; any other value, S by
                // default, selects the older one on the stage's own branch.
                if (expozitura > 0)
                {
                    if (Noris.Cyvelin.Srv.Globals.GetConfigurationItem<string>(this.FolderNumber, "planovaci_algoritmus", "S") == "N")
                        _PreplanujEtapuNove(planovaci_expozitura);
                    else
                        _PreplanujEtapu(expozitura);
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // Inside an outer transaction the exception is rethrown so the caller sees it. At
                // the outermost level it is not rethrown, and End runs without SetComplete having
                // been called.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                // Runs on every path, pairing the Begin above.
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Dohledá neukončené sledování pro aktuální operaci zakázky a pracovníka.
        /// </summary>
        /// <param name="zakazkaInst"></param>
        /// <returns></returns>
        private int _NajdiNeukonceneSledovani(INrsInstance zakazkaInst)
        {
            // Worker and operation default to 0 when missing.
            int pracovnik = zakazkaInst.Master.GetItemInt32(0, "pracovnik", 0);
            int operace_postupu = zakazkaInst.Master.GetItemInt32(0, "aktualni_operace", 0);
            // Matches tracking rows of this order with the same worker and operace_postupu and no
            // datum_ukonceni. The default 0 is returned when none match.
            int sledovani = SqlSelect.GetInt32("SELECT cislo_nonsubjektu FROM lcs.sledovani_22 WHERE pracovnik =" + Format.ToSql(pracovnik) + " AND zakazka =" + Format.ToSql(zakazkaInst.RecordNumber) + " AND operace_postupu=" + Format.ToSql(operace_postupu) + " AND datum_ukonceni is null", 0);
            return sledovani;
        }

        /// <summary>
        /// Dohledá neukončené sledování pro aktuální operaci zakázky a pracovníka.
        /// </summary>
        /// <param name="zakazka"></param>
        /// <returns></returns>
        private int _NajdiNeukonceneSledovani(int zakazka)
        {
            // Dialog events run before any action has loaded the order, so a fresh instance is
            // opened for the lookup and disposed afterwards.
            using (INrsInstance zakazkaInst = NrsInstance.GetInstance(22017))
            {
                zakazkaInst.Retrieve(zakazka);
                return _NajdiNeukonceneSledovani(zakazkaInst);
            }
        }

        /// <summary>
        /// Na základě potřebných informací sestaví a vrátí Datastore pro běh plánovací metody.
        /// </summary>
        /// <returns>Datastore odpovídající SQL dotazu v metodě _ZakazkyProPlan()</returns>
        private Datastore _ZakazkyProPlan(int expozitura)
        {
            // Selects pending orders (stav_plan Z or C, stav_zakazky 20) of planned workplaces in
            // the stage's branch. kategorie is taken from the leader order when one is set.
            // pracovnik and zamek come from the order's own lock first, then from the leader's
            // lock. komu holds the own worker of a locked order that has a leader. A missing
            // datum_etapa is replaced by a fixed literal so the first sort key always has a value.
            string sql = "select z.cislo_subjektu, \r\n" +
"case when isnull(z.leader,0) = 0 then z.kategorie else z2.kategorie end kategorie, \r\n" +
"z.delka_planu, \r\n" +
"case when z.zamek='A' then z.pracovnik when z2.zamek='A' then z2.pracovnik end pracovnik, \r\n" +
"case when z.zamek='A' then 'A' when z2.zamek='A' then 'A' else 'N' end zamek, \r\n" +
"z.stav_plan, z.zac_plan, z.konec_plan, datum_etapa = isnull(z.datum_etapa,'2030-01-01 13:00'), \r\n" +
"pridavek = isnull(r.pridavek, 0.00), leader =isnull(z.leader,0), \r\n" +
"case when z.zamek='A' and z.leader>0 then z.pracovnik else 0 end komu, \r\n" +
"z2.kategorie kategorie_leader \r\n" +
"from lcs.zakazky z \r\n" +
"join lcs.operace_postupu op on op.cislo_nonsubjektu = z.aktualni_operace \r\n" +
"join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa \r\n" +
"join lcs.pracoviste p on p.cislo_subjektu = op.operace and p.planovani = 'A' \r\n" +
"join lcs.produkt_hlavicka v on v.cislo_subjektu = z.vyrobek \r\n" +
"left outer join lcs.zakazky z2 on z2.cislo_subjektu = z.leader \r\n" +
"left outer join lcs.ripovani r on r.pocet_barev = v.pocet_barev and r.vyrobek = v.cislo_poradace and r.pracoviste = p.cislo_subjektu \r\n" +
            "where z.cislo_poradace = 22017 \r\n" +
            "and z.stav_zakazky = '20' /*Ve výrobě*/ \r\n" +
            "and z.stav_plan in ('Z', 'C') \r\n" +
            "and ez.expozitura = " + Format.ToSql(expozitura) + "\r\n" +
            "order by datum_etapa asc, kategorie desc, z.leader desc";

            //selekce zakazek ve vyrobe s planem = Z (ke spusteni plan) nebo C (preplanovat)
            Datastore zakazkyDS = VD.VD.SqlSelect_CreateDatastore(sql);            
            // Rows are read in the query's order: earlier datum_etapa first, then higher category,
            // then higher leader number.
            zakazkyDS.Retrieve();
            return zakazkyDS;
        }

        /// <summary>
        /// Středně složitý výpočet založený na pracovních skupinách.
        /// </summary>
        private void _PreplanujEtapu(int expozitura)
        {
            bool detailLog = false;
            // Candidate workers are employees whose pobocka equals the branch and who have both a
            // calendar and a skupina. Each row carries the latest konec_plan and the count of
            // their taken (P) orders. Sorting by pocet then kategorie puts the least loaded
            // workers first, which decides ties in the search below.
            string sql = "select p.cislo_subjektu, p.kalendar, p.kategorie, p.koeficient, \r\n" +
"konec_plan = (select max(z.konec_plan) from lcs.zakazky z where (z.pracovnik = p.cislo_subjektu and z.stav_plan = 'P') ), \r\n" +
"pocet = (select count(*) from lcs.zakazky z  where (z.pracovnik = p.cislo_subjektu and z.stav_plan = 'P') ) \r\n" +
"from lcs.pracovnik p join lcs.zamestnanci z on z.cislo_subjektu = p.zamestnanec \r\n" +
"where p.kalendar is not null \r\n" +
"and p.skupina is not null  \r\n" +
            "and z.pobocka = " + Format.ToSql(expozitura) + "\r\n" +
"order by pocet, kategorie";
            //Dohledani pracovniku pro skupinu              
            Datastore pracDS = VD.VD.SqlSelect_CreateDatastore(sql);
            int ip = pracDS.Retrieve();
            // Without any worker nothing can be assigned, so this is reported as an error.
            if (ip == 0) Message.Error("Pro expozituru %0 není k dispozici žádný pracovník.", SqlSelect.GetName(expozitura));
            // konec[i] is the time worker row i becomes free. It starts at that worker's latest
            // taken order end, raised to now and moved to the calendar's next start when one is
            // found. Each assignment then moves it forward.
            DateTime[] konec = new DateTime[ip];
            DateTime dtnow = Noris.LCS.Base.Globals.GetDate();
            for (int i = 0; i < ip; i++)
            {
                konec[i] = pracDS.GetItemDateTime(i, "konec_plan", dtnow);
                if (konec[i] < dtnow) konec[i] = dtnow;
                DateTime? dtr = PlanovaciKalInst.f_get_next_datetime(pracDS.GetItemInt32(i, "kalendar"), konec[i], 0);
                if (!dtr.HasValue) Message.WarningWithContext(0, 0, pracDS.GetItemInt32(i, "cislo_subjektu"), "Pro pracovníka se nenalezla volná pracovní doba.");
                else konec[i] = dtr.Value;
            }
            //end pracovníci
            Datastore zakazkyDS = _ZakazkyProPlan(expozitura);
            int zk = zakazkyDS.RowCount();
            if (detailLog) Message.Info("Načteno %0 zakázek pro přeplánování.", zk);
            // Earlier-dated and higher-category orders are processed first and so claim the
            // earliest free slots.
            for (int index = 0; index < zk; index++)
            {
                int kat = -1;
                DateTime? ure = DateTime.MaxValue;
                DateTime? end;
                int zakazka = zakazkyDS.GetItemInt32(index, "cislo_subjektu");
                using INrsInstance zakazkaIns = NrsInstance.GetInstance(22017);
                zakazkaIns.Retrieve(zakazka);
                // Each order is first marked C. It becomes Z only if a worker is found, so an
                // order that cannot be placed is saved as C.
                zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "stav_plan", "C");
                if (detailLog) Message.Info("Zpracování zakázky %0, kategorie %1", zakazkaIns.Reference,
                    zakazkyDS.GetItemInt32(index, "kategorie", 0));
                decimal? delkaPlanuNull = zakazkyDS.GetItem<decimal?>(index, "delka_planu");
                // An order without plan length is unplanned right away: state N, plan dates and
                // datum_etapa cleared, and saved before moving to the next order.
                if (!delkaPlanuNull.HasValue)
                {
                    Message.WarningWithContext(22017, 0, zakazka, "Zakázka nemá nastavenu délku plánu a bude odplánována.");
                    zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "stav_plan", "N");
                    zakazkaIns.Master.SetNull(0, "zac_plan");
                    zakazkaIns.Master.SetNull(0, "konec_plan");
                    zakazkaIns.Master.SetNull(0, "datum_etapa");
                    zakazkaIns.Update();
                    continue;
                }
                decimal delkaPlanu = delkaPlanuNull.Value;
                int pracovnik = zakazkyDS.GetItemInt32(index, "pracovnik", 0);
                int leader = zakazkyDS.GetItemInt32(index, "leader");
                // komu is nonzero when the row's own lock names a worker or an earlier row of the
                // same leader group has been assigned.
                int komu = zakazkyDS.GetItemInt32(index, "komu");
                decimal pridavek = zakazkyDS.GetItemDecimal(index, "pridavek", 0);
                bool zamek = zakazkyDS.GetItemString(index, "zamek", "") == "A";

                if (detailLog)
                {
                    if (zamek) Message.Info("Nastaven zámek");
                    if (leader > 0) Message.Info("Nastaven leader");
                    if (komu > 0) Message.Info("Nastaven komu");
                }

                for (int jndex = 0; jndex < ip; jndex++)
                {
                    int pracNum = pracDS.GetItemInt32(jndex, "cislo_subjektu");
                    decimal koef = pracDS.GetItemDecimal(jndex, "koeficient", Decimal.One);
                    int kal = pracDS.GetItemInt32(jndex, "kalendar");
                    int pocet = pracDS.GetItemInt32(jndex, "pocet", 0);
                    if (detailLog) Message.Info("Zkouším %0. zaměstnance, kategorie %1.", jndex + 1, pracDS.GetItemInt32(jndex, "kategorie", 0));
                    // A locked order, or one whose leader group already has a worker, goes to that
                    // worker only. The first matching row is taken without comparing end times. If
                    // that worker has no further calendar time or no row matches, kat stays -1.
                    if (leader > 0 && komu > 0 || zamek) //priorita je zamek či leader 
                    {
                        if (detailLog) Message.Info("Testuji leadera a zámek");
                        if (zamek && pracNum == pracovnik || (leader > 0 && pracNum == komu))
                        {
                            // Added time is (plan length × worker coefficient + pridavek) × 3600.
                            // For example, 2 × 1.5 + 0.5 = 3.5 gives 12600.
                            end = PlanovaciKalInst.f_get_next_datetime(kal, konec[jndex], Convert.ToDouble((delkaPlanu * koef + pridavek) * 3600));
                            if (!end.HasValue)
                            {
                                Message.WarningWithContext(0, 0, pracNum, "Pracovník nemá v kalendáři další volný termín.");
                                Message.WarningWithContext(22017, 0, zakazka, "K zakázce se zámkem nebo leadrem se nedohledal volný termín.");
                                break;
                            }
                            kat = jndex;
                            ure = end.Value;
                            if (detailLog) Message.Info("Dohledán leader nebo zámek");
                            break;

                        }
                    }
                    else
                    {
                        if (detailLog) Message.Info("není komu ani zámek ");
                        // Otherwise every worker whose category is at least the order's competes
                        // on end time. The category compared is the leader's when the order has a
                        // leader.
                        int katPrac = pracDS.GetItemInt32(jndex, "kategorie", 0);
                        int katZakazky = zakazkyDS.GetItemInt32(index, "kategorie", 0);
                        if (katPrac >= katZakazky)
                        {
                            if (detailLog) Message.Info("Vyhovujici kategorie");
                            end = PlanovaciKalInst.f_get_next_datetime(kal, konec[jndex], Convert.ToDouble((delkaPlanu * koef + pridavek) * 3600));
                            if (!end.HasValue)
                            {
                                Message.ErrorWithContext(0, 0, pracNum, "Pracovník nemá v kalendáři další volný termín.");
                            }                            
                            // ure starts at DateTime.MaxValue, so the first eligible worker always
                            // becomes the current best. Only a strictly earlier end replaces it,
                            // so on equal ends the earlier row, with fewer taken orders, keeps the
                            // order.
                            if (end.Value < ure)
                            {
                                if (detailLog) Message.Info("Lepší termín: %0 < %1", end.Value, ure);
                                kat = jndex;
                                ure = end;
                            }
                            else
                            {
                                if (detailLog) Message.Info("Horší termín: %0 >= %1", end.Value, ure);
                            }
                        }
                        else
                        {
                            if (detailLog) Message.Info("Nevyhovujici kategorie");
                        }
                    }
                }
                if (kat < 0)
                {
                    Message.WarningWithContext(22017, 0, zakazka, "Zakázku se nepodařilo zaplánovat. Nedohledal se vhodný pracovník s volným termínem");
                }
                else
                {
                    int pracovnikNum = pracDS.GetItemInt32(kat, "cislo_subjektu");
                    int kalendarNum = pracDS.GetItemInt32(kat, "kalendar");
                    decimal koeficientPrac = pracDS.GetItemDecimal(kat, "koeficient", Decimal.One);
                    // The end is recomputed for the chosen worker from the same inputs. It must
                    // not be later than the value found during the search.
                    end = PlanovaciKalInst.f_get_next_datetime(kalendarNum, konec[kat], Convert.ToDouble((delkaPlanu * koeficientPrac + pridavek) * 3600));
                    if (!end.HasValue)
                    {
                        Message.WarningWithContext(0, 0, pracovnikNum, "Pracovník nemá v kalendáři další volný termín.");
                        Message.ErrorWithContext(22017, 0, zakazka, "Vybranému pracovníkovi se nepodařilo dopočítat koncový termín.");
                    }
                    DateTime konecZakazky = end.Value;
                    if (konecZakazky > ure) //termin test a seznamu se nesmi lisit
                    {                        
                        Message.ErrorWithContext(22017, 0, zakazka, "Koncový termín pro pracovníka je vyšší než pro zakázku.");
                    }
                    zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "stav_plan", "Z");
                    // zac_plan is the worker's free time before this order and konec_plan the
                    // found end. datum_etapa is filled with the end only when it is empty.
                    zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "zac_plan", konec[kat]);
                    zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "konec_plan", ure);
                    if (zakazkaIns.Master.IsNull(0, "datum_etapa"))
                        zakazkaIns.DataContainer.SetItem(zakazkaIns.Master, 0, "datum_etapa", ure);
                    zakazkaIns.DataContainer.SetRelation(zakazkaIns.Master, 0, "pracovnik", pracovnikNum);
                    // Moves the worker's free time to this order's end, so the next order for the
                    // same worker queues after it.
                    konec[kat] = konecZakazky; //pracovniku posun

                    // The first order of a leader group without a known worker fixes the worker
                    // for the whole group. komu is written into every row with the same leader, so
                    // later rows take the lock branch for this worker. Rows already processed are
                    // not revisited.
                    if (leader > 0 && komu == 0)
                    {
                        for (int index1 = 0; index1 < zk; index1++)
                        {
                            if (leader == zakazkyDS.GetItemInt32(index1, "leader", 0))
                                zakazkyDS.SetItem<int>(index1, "komu", pracovnikNum);
                        }
                    }
                }
                // Saved on every path except the early unplanning above, so a failed search leaves
                // the order in state C.
                zakazkaIns.Update();
            }
        }

        /// <summary>
        /// Dohledá veškerá data, aby se mohlo zplánovat z jedné DB volání. 
        /// </summary>
        /// <param name="expozitura"></param>
        /// <returns></returns>
        private Datastore _ZakazkyProPlanNove(int expozitura)
        {
            // Selects the same kind of pending orders, but matches the branch through the planning
            // branch, with a fallback to the stage's own branch as in _KontrolaPlanovani.
            // pracovnik is kept only for orders locked themselves. An order that is its own leader
            // gets is_leader A and leader 0. Because A sorts before N, leader orders come before
            // their members within the same date and category.
            string sql =
@"SELECT 
z.cislo_subjektu,
z.reference_subjektu, 
isnull(z.tiskarna, z.zakaznik) tiskarna, 
iif(isnull(z.leader,0) = 0, z.kategorie, l.kategorie) kategorie, 
z.delka_planu, 
iif(z.zamek='A', z.pracovnik, 0) pracovnik,
isnull(z.datum_etapa,'2030-01-01 13:00') datum_etapa, 
isnull(r.pridavek, 0.00) pridavek, 
iif(z.cislo_subjektu = isnull(z.leader,0), 'A', 'N') is_leader,            /* sam sobe leader - musi se zaplanovat prvni */
iif(z.cislo_subjektu = isnull(z.leader,0), 0, isnull(z.leader,0)) leader    /* sam sobe leader - nebude se hledat leader */
FROM lcs.zakazky z 
JOIN lcs.operace_postupu op on op.cislo_nonsubjektu = z.aktualni_operace 
JOIN lcs.pracoviste p on p.cislo_subjektu = op.operace and p.planovani = 'A' 
JOIN lcs.produkt_hlavicka v on v.cislo_subjektu = z.vyrobek 
JOIN lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa 
LEFT OUTER JOIN lcs.uda_expozitura_vlastni uda_exp ON uda_exp.cislo_subjektu = ez.expozitura
LEFT OUTER JOIN lcs.zakazky l on l.cislo_subjektu = z.leader 
LEFT OUTER JOIN lcs.ripovani r on r.pocet_barev = v.pocet_barev and r.vyrobek = v.cislo_poradace and r.pracoviste = p.cislo_subjektu 
WHERE z.cislo_poradace = 22017 
and z.stav_zakazky = '20' /*Ve výrobě*/ 
and z.stav_plan in ('Z', 'C') 
and isnull(uda_exp.planovaci_expozitura, ez.expozitura) = " + Format.ToSql(expozitura) + "\r\n" +
@"ORDER BY datum_etapa asc, kategorie desc, is_leader asc, leader asc";

            //selekce zakazek ve vyrobe s planem = Z (ke spusteni plan) nebo C (preplanovat)
            Datastore zakazkyDS = SqlSelect.RetrieveDatastore(sql);
            // Rows keep their values from this retrieval even after the unplanning pass changes
            // the stored orders.
            return zakazkyDS;
        }

        /// <summary>
        /// Dohledá veškerá data, aby se mohlo pracovat z jedné DB volání.
        /// </summary>
        /// <param name="expozitura"></param>
        /// <returns></returns>
        private Datastore _PracovniciProPlanNove(int expozitura)
        {
            // Gives each candidate worker an initial free time: the latest konec_plan of their
            // taken (P) orders, or null when they hold none. The filter matches
            // _PracovniciSledovani, so both sets name the same workers.
            string sql =
@"SELECT 
p.cislo_subjektu, 
(select max(z.konec_plan) from lcs.zakazky z where (z.pracovnik = p.cislo_subjektu and z.stav_plan = 'P')) konec_plan
FROM lcs.pracovnik p 
WHERE p.kalendar is not null 
AND p.planovaci_expozitura = " + Format.ToSql(expozitura);
            Datastore pracovniciDS = SqlSelect.RetrieveDatastore(sql);
            return pracovniciDS;
        }

        /// <summary>
        /// Dohledá veškerá data, aby se mohlo pracovat z jedné DB volání.
        /// </summary>
        /// <param name="expozitura"></param>
        /// <param name="tiskarna"></param>
        /// <returns></returns>
        private Datastore _PracovniciSledovani(int expozitura, int tiskarna)
        {
            // Rates workers for one tiskarna. pocet_vykonu counts tracking records not excluded
            // from planning whose worker is the candidate's mistr if set, otherwise the candidate,
            // with this tiskarna and zac_plan fewer than _PocetDni days ago. Rows are sorted by
            // that count, highest first; koeficient defaults to 1.
            string sql =
@"SELECT 
p.cislo_subjektu, 
(select count(*) from lcs.sledovani_22 s where s.vyloucit_z_planovani = 'N' and s.pracovnik = isnull(p.mistr, p.cislo_subjektu) and s.tiskarna = " + Format.ToSql(tiskarna) + " and datediff(day, s.zac_plan, getdate())<" + Format.ToSql(this._PocetDni) + @") pocet_vykonu,
p.kalendar, 
p.kategorie, 
isnull(p.koeficient, 1) koeficient
FROM lcs.pracovnik p 
WHERE p.kalendar is not null 
AND p.planovaci_expozitura = " + Format.ToSql(expozitura) + "\r\n" +
@"ORDER BY pocet_vykonu desc";
            Datastore pracovniciDS = SqlSelect.RetrieveDatastore(sql);
            return pracovniciDS;
        }

        /// <summary>
        /// Provede výpočet plánu pro danou expozituru.
        /// </summary>
        /// <param name="expozitura"></param>
        private void _PreplanujEtapuNove(int expozitura)
        {
            DateTime now;
            int zk = 0;
            now = Noris.LCS.Base.Globals.GetDate();
            Datastore zakazkyDS = _ZakazkyProPlanNove(expozitura);
            // Captures the order numbers before unplanning. The datastore itself still holds each
            // row's original values, including a locked pracovnik.
            Int32Array zakazkyVsichni = new Int32Array(zakazkyDS.AsEnumerable().Select(x => Datastore.GetItem<int>(x, "cislo_subjektu")).ToArray());
            //odplanovat vsechny (i pozastavene) zakazky
            using (INrsInstance zakazkaInst = NrsInstance.GetInstance(22017))
            {
                // Resets every selected order to C before assigning any of them, so orders are
                // later placed only against the P work of each worker.
                foreach (int i in zakazkyVsichni)
                {
                    zakazkaInst.Retrieve(i);
                    zakazkaInst.Master.SetItem<string>(0, "stav_plan", "C");
                    // Locked orders keep their worker; the others lose it. Leader lookups below
                    // therefore see only a lock or a worker assigned earlier in this run.
                    if (zakazkaInst.Master.GetItemString(0, "zamek", "") != "A")
                        zakazkaInst.Master.SetNull(0, "pracovnik");
                    zakazkaInst.Master.SetNull(0, "zac_plan");
                    zakazkaInst.Master.SetNull(0, "konec_plan");
                    zakazkaInst.Update();
                    Message.InfoWithContext(22017, 0, i, "Odplánování zakázky '%0'.", zakazkaInst.Reference);
                }
            }
            zk = zakazkyDS.RowCount();
            if (_DetailLog) Message.Info("Načteno %0 zakázek pro přeplánování.", zk);
            // Keyed by worker number. Each value is the time that worker becomes free and is
            // advanced after every assignment.
            Dictionary<int, DateTime> lastEndTimes = new Dictionary<int, DateTime>();//kdo kdy skonci s prací

            Datastore pracovniciDS = _PracovniciProPlanNove(expozitura);
            int pracovniciPocet = pracovniciDS.RowCount();
            if (pracovniciPocet == 0) Message.Error("Pro expozituru %0 není k dispozici žádný pracovník.", SqlSelect.GetName(expozitura));
            for (int i = 0; i < pracovniciPocet; i++)
            {
                // A missing or past end is raised to now, so no order starts in the past.
                DateTime konecPlanu = pracovniciDS.GetItemDateTime(i, "konec_plan", now);
                if (konecPlanu < now) konecPlanu = now;
                lastEndTimes.Add(pracovniciDS.GetItemInt32(i, "cislo_subjektu"), konecPlanu);
            }

            // Orders are taken in the datastore's order: date, then category, then leaders before
            // their members.
            for (int index = 0; index < zk; index++)
            {
                int zakazka = zakazkyDS.GetItemInt32(index, "cislo_subjektu");
                string zakazkaRef = zakazkyDS.GetItemString(index, "reference_subjektu");
                int tiskarna = zakazkyDS.GetItemInt32(index, "tiskarna");
                DateTime datumZakazky = zakazkyDS.GetItemDateTime(index, "datum_etapa");
                int leader = zakazkyDS.GetItemInt32(index, "leader");
                decimal pridavek = zakazkyDS.GetItemDecimal(index, "pridavek", decimal.Zero);
                decimal? delkaPlanuZakazkyNull = zakazkyDS.GetItem<decimal?>(index, "delka_planu");
                // The order stays in state C from the unplanning pass and gets no worker or dates.
                if (!delkaPlanuZakazkyNull.HasValue)
                {
                    Message.WarningWithContext(22017, 0, zakazka, "Zakázka '%0' nemá nastavenu délku plánu a nebude zaplánována.", zakazkaRef);
                    continue;
                }

                // Queried once per order, because the experience count depends on the order's
                // tiskarna.
                Datastore sledovaniDS = _PracovniciSledovani(expozitura, tiskarna);                    
                DateTime? finish;
                
                int pracovnikNum = 0;
                int zakazkaLimit = zakazkyDS.GetItemInt32(index, "pracovnik", 0);
                if (zakazkaLimit > 0 && _DetailLog)
                    Message.InfoWithContext(22017, 0, zakazka, "Zakázka '%0' má zamčeného pracovníka '%1'.", zakazkaRef, SqlSelect.GetName(zakazkaLimit));
                // Without its own lock, a group member takes the worker currently stored on its
                // leader order. That worker is set only if the leader is locked or was assigned
                // earlier in this run; otherwise the unplanning pass cleared it and the member is
                // skipped.
                if (zakazkaLimit == 0 && leader > 0)
                {
                    zakazkaLimit = SqlSelect.GetAttributeInt32(22017, leader, "pracovnik");
                    if (zakazkaLimit == 0)
                    {
                        Message.WarningWithContext(0, 0, zakazka, "Leader k zakázce '%0' nemá nastaveného pracovníka. Zakázka nebude zaplánována.", zakazkaRef);
                        continue;
                    }
                    if (_DetailLog)
                        Message.InfoWithContext(22017, 0, zakazka, "Zakázka '%0' má nastaveného leadera.", zakazkaRef);
                }

                int pracovnikInd;
                DateTime zakazkaStart;
                DateTime? pracovnikFinish;

                if (zakazkaLimit > 0)
                {
                    //Pracovnik pro zakazku je pevne vybran (zamek nebo leader u leadera)
                    pracovnikInd = sledovaniDS.FindRow("cislo_subjektu=" + Format.ToDataExpression(zakazkaLimit));
                    // The fixed worker must be among the candidates of this branch; otherwise the
                    // order is skipped.
                    if (pracovnikInd<0)
                    {
                        Message.WarningWithContext(22017, 0, zakazka, "Zakázka '%0' se zámkem nebo leaderem má nastaveného pracovníka '%1', který nesplňuje podmínky pro plánování. Zakázka nebude zaplánována.", zakazkaRef, SqlSelect.GetName(zakazkaLimit));
                        continue;
                    }                        
                    decimal koeficient = sledovaniDS.GetItemDecimal(pracovnikInd, "koeficient", Decimal.One);
                    int kalendar = sledovaniDS.GetItemInt32(pracovnikInd, "kalendar");
                    // Found in lastEndTimes because FindRow succeeded and both worker queries
                    // share the same filter.
                    zakazkaStart = lastEndTimes[zakazkaLimit];
                    // Offset is (plan length × coefficient + pridavek) × 3600. For example, 4 × 1
                    // + 0.25 gives 15300.
                    finish = PlanovaciKalInst.f_get_next_datetime(kalendar, zakazkaStart, Convert.ToDouble((delkaPlanuZakazkyNull.Value * koeficient + pridavek) * 3600));
                    if (!finish.HasValue)
                    {
                        Message.WarningWithContext(22017, 0, zakazka, "Pracovník '%1' k zakázce '%0' se zámkem nebo leaderem nemá v kalendáři další volný termín. Zakázka nebude zaplánována.", zakazkaRef, SqlSelect.GetName(zakazkaLimit));
                        continue;
                    }                        
                    pracovnikNum = zakazkaLimit;
                }
                else
                { //Zakázka nemá pevně nastaveného pracovníka (nemá zámek, ani není u leadera)
                    if (_DetailLog) Message.InfoWithContext(22017, 0, zakazka, "Zakázka '%0' nemá zámek ani leadera.", zakazkaRef);
                    // A far-future value, so the first worker with a computed end replaces it.
                    // pracovnikNum 0 still means no worker has been chosen.
                    finish = new DateTime(2100, 1, 1); //daleko v budoucnosti
                    int zakazkaKategorie = zakazkyDS.GetItemInt32(index, "kategorie", 0);

                    //Dohledej nejvhodnějšího pracovníka podle termínu dokončení etapy
                    for (int j = 0; j < sledovaniDS.RowCount(); j++)
                    {
                        int pracNum = sledovaniDS.GetItemInt32(j, "cislo_subjektu", 0);
                        if (_DetailLog) Message.Info("Test %0. pracovníka z %1: %2", j + 1, pracovniciPocet, SqlSelect.GetName(pracNum));
                        int pracovnikHistorieVykonu = sledovaniDS.GetItemInt32(j, "pocet_vykonu", 0);
                        // Rows are sorted by experience, highest first, so a zero count means
                        // every later row is zero too. At row 0 a warning is issued and the loop
                        // moves to row 1, which breaks as it is zero as well. At a later row the
                        // loop simply stops. Either way only experienced workers are compared.
                        if (pracovnikHistorieVykonu == 0)
                        {
                            //prvni pracovnik v poradi je nejlepsi => za sledovane obdobi nezna zkusenost se zata tiskarnou => etapa se nezaplanuje
                            if (j == 0)
                            {
                                Message.WarningWithContext(22017, 0, zakazka, "S tiskárnou '%1' zakázky '%0' nemá za sledované období %2 dnů zkušenost žádný pracovník. Zakázka nebude zaplánována.", zakazkaRef, SqlSelect.GetName(tiskarna), this._PocetDni);
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        int pracKat = sledovaniDS.GetItemInt32(j, "kategorie", 0);

                        // The order's category may be the leader's, as selected by
                        // _ZakazkyProPlanNove.
                        if (pracKat >= zakazkaKategorie) //kategorie pracovníka je stejná nebo vyšší než kategorie zakázky
                        {
                            if (_DetailLog) Message.Info("Vyhovujici kategorie");
                            decimal koeficient = sledovaniDS.GetItemDecimal(j, "koeficient", Decimal.One);
                            int kalendar = sledovaniDS.GetItemInt32(j, "kalendar");
                            zakazkaStart = lastEndTimes[pracNum];
                            pracovnikFinish = PlanovaciKalInst.f_get_next_datetime(kalendar, zakazkaStart, Convert.ToDouble((delkaPlanuZakazkyNull.Value * koeficient + pridavek) * 3600));
                            if (!pracovnikFinish.HasValue)
                            {
                                if (_DetailLog) Message.Info("Pracovník nemá v kalendáři volný termín pro dokončení zakázky.");
                                continue;
                            }
                            // Only a strictly earlier end wins, so on equal ends the earlier, more
                            // experienced row keeps the order.
                            if (pracovnikFinish.Value < finish)
                            {
                                if (_DetailLog) Message.Info("Pracovník má lepší termín: %0 < %1", pracovnikFinish.Value, finish);
                                pracovnikNum = pracNum;
                                finish = pracovnikFinish;
                            }
                            else
                            {
                                if (_DetailLog) Message.Info("Pracovník má horší termín: %0 >= %1", pracovnikFinish.Value, finish);
                            }
                        }
                        else
                        {
                            if (_DetailLog) Message.Info("Pracovník nemá vyhovujici kategorie");
                        }
                    }
                    // Reached when no experienced worker of a sufficient category had calendar
                    // time.
                    if (pracovnikNum == 0)
                    {
                        Message.WarningWithContext(22017, 0, zakazka, "Pro zakázku '%0' %1. kategorie se nepodařilo dohledat dostatečně zkušeného pracovníka. Zakázka nebude zaplánována.", zakazkaRef, zakazkaKategorie);
                        continue;
                    }
                }
                // Both branches meet here. The chosen worker's calendar with offset 0 gives the
                // actual start from their free time, and that start becomes zac_plan.
                pracovnikInd = sledovaniDS.FindRow("cislo_subjektu=" + Format.ToDataExpression(pracovnikNum));
                int kalendarNum = sledovaniDS.GetItemInt32(pracovnikInd, "kalendar");
                DateTime zacatekZakazky = lastEndTimes[pracovnikNum];
                DateTime? zacatekPracovnika = PlanovaciKalInst.f_get_next_datetime(kalendarNum, zacatekZakazky, 0);
                
                if (!zacatekPracovnika.HasValue)
                    Message.ErrorWithContext(22017, 0, zakazka, "Datová nekonzistence při plánování zakázky '%0': Dohledanému pracovníkovi '%1' se nedohledal začátek volné pracovní doby.", zakazkaRef, SqlSelect.GetName(pracovnikNum));                    
                // Start and finish come from the same calendar and free time, so a start after the
                // finish is reported as a data inconsistency.
                if (zacatekPracovnika > finish) 
                    Message.ErrorWithContext(22017, 0, zakazka, "Datová nekonzistence při plánování zakázky '%0': Dohledanému pracovníkovi '%1' se chybně spočítal začátek a konec pracovní doby.", zakazkaRef, SqlSelect.GetName(pracovnikNum));                    

                // Writes the assignment: state Z, worker, start and finish.
                using (INrsInstance zakazkaInst = NrsInstance.GetInstance(22017))
                {
                    zakazkaInst.Retrieve(zakazka);
                    zakazkaInst.Master.SetItem<string>(0, "stav_plan", "Z");
                    zakazkaInst.Master.SetItem<int>(0, "pracovnik", pracovnikNum);
                    zakazkaInst.Master.SetItem<DateTime?>(0, "zac_plan", zacatekPracovnika);
                    zakazkaInst.Master.SetItem<DateTime?>(0, "konec_plan", finish);
                    zakazkaInst.Update();
                }
                // On the next line the worker's free time moves to this finish, so later orders
                // assigned to them queue after it.
                Message.InfoWithContext(22017, 0, zakazka, "Zaplánování zakázky '%0'.", zakazkaRef);
                
                //posun konce práce pracovníka na konec zaplánované zakázky
                lastEndTimes[pracovnikNum] = finish.Value;                    
            }
        }
    }
}
