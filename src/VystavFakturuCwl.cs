/*
 * Turns the selected jobs (records of lcs.zakazky) into issued invoices or pro-forma invoices
 * inside one database transaction. Init validates the selection and asks the user about related
 * open or unchecked jobs. The single-order actions then build one invoice per distinct order key
 * through fakturuj, while the _multi actions put all selected jobs on one invoice through
 * fakturuj_multi. For each invoice, VytvorHlavicku creates and saves the header, _PridejPolozky
 * appends each job's lines and marks the job invoiced, and _UkonciFakturu saves the result. The
 * fields _CiziMena, _Predfaktura and Dobropisovat_slevy carry header choices into line creation,
 * so a header must exist before its lines.
 */
using Noris.LCS.Base;
using Noris.LCS.Base.WorkflowTasks;
using Noris.LCS.PrimaryVATDocument;
using Noris.Repo;
using Noris.Srv;
using Noris.Srv.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DbTransaction = Noris.Srv.DbTransaction;
using System.Linq;

namespace Noris.Cyvelin.Synebex
{
    internal class VystavFakturuCwl : NrsCowley
    {
        /// <summary>
        /// Set to true in VytvorHlavicku when the customer's currency code differs from the main
        /// currency, and never set back to false in this class. _PridejPolozky uses it to write
        /// unit prices into cena_jedn_mena instead of cena_jedn.
        /// </summary>
        private bool _CiziMena = false;
        /// <summary>
        /// The customer's dobropisovat_slevy flag, loaded in VytvorHlavicku with "N" as the
        /// default. When it equals "A", _PridejPolozky adds no discount line.
        /// </summary>
        private string Dobropisovat_slevy;
        /// <summary>
        /// Set by the two pre-invoice actions. It makes VytvorHlavicku choose the pro-forma folder
        /// ahead of both the currency and the domestic folder.
        /// </summary>
        private bool _Predfaktura = false;
        /// <summary>
        /// Distinct order keys of the selected jobs: the order number, or the job reference when
        /// the order number is null. Filled in Init only for vyfakturovani and predvyfakturovani;
        /// fakturuj builds one invoice per key.
        /// </summary>
        private StringArray _Objednavky;

        /// <summary>
        /// Runs before the actions and reports an error for an empty selection, for jobs of more
        /// than one customer, or for more than one billing address. It then asks the user about
        /// related jobs, and a non-zero answer to a question stops the process.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (RecordNumbers.Count == 0)
                Message.Error("Musí být vybrána alespoň jedna zakázka");
            Int32Array zakaznici;
            string sql = "select distinct zakaznik from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
            // GetInt32Array returns the row count, so more than one distinct customer means a
            // mixed selection. zakaznici[0] is then used below as the only customer.
            if (SqlSelect.GetInt32Array(sql, out zakaznici) > 1)
                Message.Error("Vybrané zakázky patří k různým zákazníkům.");
            sql = "select distinct fakturovat_na from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
            Int32Array fa_na;
            if (SqlSelect.GetInt32Array(sql, out fa_na) > 1)
                Message.Error("Vybrané zakázky mají různé fakturační adresy.");

            // The single-order actions look for other uninvoiced jobs of the same orders. The
            // _multi actions take the else branch and only check whether the selected jobs passed
            // evidence control.
            if (Action == "vyfakturovani" || Action == "predvyfakturovani")
            {
                sql = "select distinct coalesce(c_objednavky, reference_subjektu) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
                SqlSelect.GetStringArray(sql, out _Objednavky);
                // The customer's kontrola_spolecne_fakturace defaults to "A", so the open-jobs
                // check runs unless the flag holds some other value.
                string kontrolavat = SqlSelect.GetString("select kontrola_spolecne_fakturace from lcs.zakaznik where organizace =" + Format.ToSql(zakaznici[0]), "A");
                if (kontrolavat == "A")
                {
                    foreach (string o in _Objednavky)
                    {
                        // Finds jobs that share the order key and billing address but lie outside
                        // the selection, are still uninvoiced (datum_fak null) and have a billing
                        // state other than '0' or '4'. Jobs invoiced by this class get datum_fak
                        // set, so they drop out of this list.
                        sql = @"SELECT z.reference_subjektu, z.stav_zakazky, o.nazev 
FROM lcs.zakazky z 
LEFT OUTER JOIN lcs.operace_postupu o ON o.cislo_nonsubjektu = z.aktualni_operace
WHERE coalesce(z.c_objednavky, z.reference_subjektu) =  " + Format.ToSql(o) + @"
AND z.fakturovat_na = " + Format.ToSql(fa_na[0]) + @"
AND z.stav_fakturace not in ('0', '4')
AND z.datum_fak is null
AND z.cislo_subjektu not in (" + Format.ToSql(RecordNumbers) + ")";
                        Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
                        if (ds.Retrieve() > 0)
                        {
                            string message = Message.GetMessage("K objednávce '%0' existují další nefakturované zakázky:\r\n", new object[] { o });
                            for (int i = 0; i < ds.RowCount(); i++)
                            {
                                message += Message.GetMessage("Zakázka %0 ve stavu %1 na operaci %2 \r\n", new object[] { ds.GetItemString(i, "reference_subjektu"), EditStyles.GetDisplayValue("stav_zakazky_synebex", ds.GetItemString(i, "stav_zakazky")), ds.GetItemString(i, "nazev") });
                            }
                            message += "Chete pokračovat ve fakturaci bez těchto zakázek?";
                            // An answer of 0 is taken as yes. Any other answer stops the whole
                            // process, so declining for one order cancels invoicing for every
                            // order.
                            int yesno = ModalWindows.YesNo(0, message);
                            if (yesno != 0)
                                Message.StopProcess();
                        }
                    }
                }
            }
            else
            {
                // Lists the selected jobs whose kontrola_evidence is 'N' and asks whether to
                // invoice them without that control.
                sql = "select distinct reference_subjektu from lcs.zakazky where kontrola_evidence = 'N' and cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
                StringArray na;
                if (SqlSelect.GetStringArray(sql, out na) > 0)
                {
                    int yesno = ModalWindows.YesNo(0, Message.GetMessage("Následující zakázky nebyly zkontrolovány: %0.\r\n Chcete pokračovat ve fakturaci bez jejich kontroly?", new object[] { na.ToString() }));
                    if (yesno != 0)
                        Message.StopProcess();
                }
            }

            // The range equals the number of selected jobs; both fakturuj variants advance it by
            // one per job processed.
            Progress.Init(0, RecordNumbers.Count);
        }

        /// <summary>
        /// Invoices the selection with one issued invoice per order key.
        /// </summary>
        public void vyfakturovani()
        {
            fakturuj();
        }
        /// <summary>
        /// Same as vyfakturovani, but the flag set first sends the invoices to the pro-forma
        /// folder.
        /// </summary>
        public void predvyfakturovani()
        {
            _Predfaktura = true;
            fakturuj();
        }

        /// <summary>
        /// Puts every selected job on a single invoice.
        /// </summary>
        public void vyfakturovani_multi()
        {
            fakturuj_multi();
        }
        public void predvyfakturovani_multi()
        {
            _Predfaktura = true;
            fakturuj_multi();
        }

        /// <summary>
        /// Builds one invoice per entry of _Objednavky within one transaction. The first selected
        /// job with that key supplies the header, and every selected job with the key adds its
        /// lines. An NrsException is rethrown only inside a nested transaction; otherwise it ends
        /// here, and End runs in finally without SetComplete having been called.
        /// </summary>
        private void fakturuj()
        {
            try
            {
                DbTransaction.Current.Begin();
                for (int i = 0; i < _Objednavky.Count; i++)
                {
                    // Selects only the chosen jobs sharing the current order key; the first of
                    // them is passed to VytvorHlavicku.
                    string sql = "select z.cislo_subjektu from lcs.zakazky z where coalesce(z.c_objednavky, z.reference_subjektu) = " + Format.ToSql(_Objednavky[i]) + " and z.cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
                    Int32Array zakazky;
                    SqlSelect.GetInt32Array(sql, out zakazky);
                    using (IPvdInst fv = VytvorHlavicku(zakazky[0]))
                    {

                        for (int j = 0; j < zakazky.Count; j++)
                        {
                            _PridejPolozky(fv, zakazky[j]);
                            Progress.DoProgressRelative(1);
                        }
                        _UkonciFakturu(fv);
                    }
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested)
                {
                    throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Builds one invoice for the whole selection, with the header taken from the first
        /// selected job. _PridejPolozky reports an error for any job whose billing address differs
        /// from the header organization. The using declaration disposes the invoice when the try
        /// block is left, before End runs in finally.
        /// </summary>
        private void fakturuj_multi()
        {
            try
            {
                DbTransaction.Current.Begin();
                using IPvdInst fv = VytvorHlavicku(RecordNumbers[0]);

                foreach (int zakazka in RecordNumbers)
                {
                    _PridejPolozky(fv, zakazka);
                    Progress.DoProgressRelative(1);
                }
                _UkonciFakturu(fv);

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested)
                {
                    throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Creates, fills and saves a new invoice header for the given job and returns the open
        /// instance, which the caller disposes.
        /// </summary>
        public IPvdInst VytvorHlavicku(int cislo_subjektu)
        {
            ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.Expedovano, StavZakazky.Stornovano, StavZakazky.Ukonceno }, cislo_subjektu);
            // Loads the job through an instance of its own class and folder, so that folder's
            // configuration supplies the invoice folders.
            ZakazkyInst zakazka_inst = (ZakazkyInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(cislo_subjektu), SqlSelect.GetFolderNumber(cislo_subjektu));
            zakazka_inst.Retrieve(cislo_subjektu);

            // All three folder numbers must be configured even though only one is used per header;
            // a zero in any of them is reported.
            int poradac = zakazka_inst.Configuration.GetItem<int>("poradac_faktur", 0);
            if (poradac == 0)
                Message.Error("V konfiguraci zakázek není zadán pořadač faktur vydaných.");

            int poradac_v_mene = zakazka_inst.Configuration.GetItem<int>("poradac_faktur_v_mene", 0);
            if (poradac_v_mene == 0)
                Message.Error("V konfiguraci zakázek není zadán pořadač faktur v měně.");

            int poradac_pred = zakazka_inst.Configuration.GetItem<int>("poradac_predfaktur", 0);
            if (poradac_pred == 0)
                Message.Error("V konfiguraci zakázek není zadán pořadač předfaktur.");

            // Starts as the main currency and is replaced by the billing organization's currency.
            // A case-insensitive mismatch sets _CiziMena.
            string mena = SystemConfig.CurrentInfo.MainCurrencyCode;
            int organizace = zakazka_inst.Master.GetItemInt32(0, "fakturovat_na", 0);
            if (organizace > 0)
            {
                mena = Noris.Cyvelin.Srv.Globals.GetKodMenyZakaznika(organizace);
                if (!mena.ToUpper().Equals(SystemConfig.CurrentInfo.MainCurrencyCode.ToUpper()))
                {
                    _CiziMena = true;
                }
            }
            else
                Message.ErrorWithContext(zakazka_inst.ClassNumber, zakazka_inst.FolderNumber, zakazka_inst.RecordNumber, "Není vyplněn vztah 'Fakturovat na'.");

            // Folder and currency use separate tests. A foreign-country customer whose currency is
            // the main one lands in the currency folder without switch_mena. A domestic customer
            // with another currency gets switch_mena in the domestic folder.
            int poradac_this;
            if (_Predfaktura)
            {
                poradac_this = poradac_pred;
            }
            else if (!_IsTuzemskaOrg(organizace))
            {
                poradac_this = poradac_v_mene;
            }
            else
            {
                poradac_this = poradac;
            }

            // Reset clears the new instance before any header field is written.
            IPvdInst fv = (IPvdInst)NrsInstance.GetInstance(65, poradac_this);
            ((INrsInstance)fv).Reset();
            // For a foreign currency, the header switches to the customer's currency and takes
            // today's date as the exchange-rate date.
            if (_CiziMena)
            {
                ((INrsInstance)fv).Master.SetItem<string>(0, "switch_mena", "A");
                ((INrsInstance)fv).Master.SetItem<string>(0, "kod_meny", mena);
                ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Master, 0, "datum_kurzu", Globals.GetDate());
            }

            ((INrsInstance)fv).Master.SetRelation(0, "obchodni_pripad", cislo_subjektu);
            ((INrsInstance)fv).Master.SetItem<string>(0, "typ_uhrady", SqlSelect.GetAttributeString(base.ClassNumber, cislo_subjektu, "typ_uhrady", false));

            // Read once per header, so in fakturuj each invoice uses the flag of its own billing
            // organization.
            Dobropisovat_slevy = SqlSelect.GetString("select max(dobropisovat_slevy) from lcs.zakaznik where organizace =" + Format.ToSql(organizace), "N");
            _PrenosOrganizace(fv, organizace);
            // The header is recalculated and saved before any line is added; _PridejPolozky reads
            // its organizace and datum_duzp.
            fv.RecalcDocument();
            ((INrsInstance)fv).Update();
            return fv;
        }

        /// <summary>
        /// Appends one job's lines, an optional discount line and advance-invoice links to the
        /// invoice, then marks the job invoiced, finished and archived.
        /// </summary>
        private void _PridejPolozky(IPvdInst fv, int zakazka)
        {
            // The job is loaded by this process's class only, without a folder number.
            ZakazkyInst z = (ZakazkyInst)NrsInstance.GetInstance(base.ClassNumber);
            z.Retrieve(zakazka);
            
            // Set on the header by _PrenosOrganizace from the first job's fakturovat_na.
            int org = ((INrsInstance)fv).Master.GetItemInt32(0, "organizace");
            if (z.Master.GetItemInt32(0, "fakturovat_na", 0) != org)
                Message.Error("Různé fakturační adresy na zakázkách!");

            if (!z.Je_k_fakturaci())
                Message.ErrorWithContext(z.ClassNumber, z.FolderNumber, zakazka, "Zakázka není v povoleném Stavu fakturace.");

            if (!ZakazkyInst.Zkontrolovano(zakazka))
                Message.ErrorWithContext(z.ClassNumber, z.FolderNumber, zakazka, "Zakázka neprošla kontrolou s předkalkulací a není možné ji fakturovat.");

            if (!z.Master.IsNull(0, "dodaci_list"))
                ((INrsInstance)fv).MasterRelations.AddRelation(23678, z.Master.GetItemInt32(0, "dodaci_list"), RelationSide.Plus);

            // Selects the job's evidence rows whose item has fakturovat = 'A', ordered by
            // workplace. The account is the first non-null kontace of a planning group reached
            // from any evidence row of the same job, taking the highest poradi. It falls back to
            // the item header's kontace.
            string sql = @"SELECT subjekty_a.nazev_subjektu nazev, lcs.evidence.pracoviste pracoviste, lcs.evidence.polozka polozka, lcs.evidence.sirka sirka , lcs.evidence.delka delka, lcs.evidence.mnozstvi mnozstvi, lcs.evidence.pocet pocet, lcs.evidence.cena_jednotkova cena_jednotkova, lcs.polozky_hlavicka.dph kod_dph, lcs.evidence.cena_var cena_zaklad, isnull((select top 1 ps.kontace from lcs.evidence e left outer join lcs.pracoviste p on p.cislo_subjektu=e.pracoviste left outer join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu=p.skupina where e.zakazka=lcs.evidence.zakazka and ps.kontace is not null order by ps.poradi desc), lcs.polozky_hlavicka.kontace) kontace, lcs.evidence.cislo_nonsubjektu odvedeni, lcs.zamestnanci.utvar FROM lcs.evidence LEFT OUTER JOIN lcs.polozky_hlavicka ON lcs.evidence.polozka =  lcs.polozky_hlavicka.cislo_subjektu LEFT OUTER JOIN lcs.subjekty subjekty_a ON lcs.polozky_hlavicka.cislo_subjektu = subjekty_a.cislo_subjektu LEFT OUTER JOIN lcs.zamestnanci ON lcs.evidence.zamestnanec =lcs.zamestnanci.cislo_subjektu WHERE lcs.polozky_hlavicka.fakturovat ='A' and lcs.evidence.zakazka =" + Format.ToSql(zakazka) + " ORDER BY lcs.evidence.pracoviste ";

            Datastore ds_polozky = VD.VD.SqlSelect_CreateDatastore(sql);
            int polozek = ds_polozky.Retrieve();

            DateTime duzp = ((INrsInstance)fv).Master.GetItemDateTime(0, "datum_duzp");
            decimal zakladTotal = 0;
            int polozkaId, polozkaKodDph;
            string polozkaKodDphValue, cenaJednotkovaDphAtribut;
            // Unit prices go to the currency column when the header was created in a foreign
            // currency.
            cenaJednotkovaDphAtribut = _CiziMena ? ("cena_jedn_mena") : ("cena_jedn");
            for (int i = 0; i < polozek; i++)
            {
                polozkaId = ((INrsInstance)fv).NewEntry();
                decimal pocet = ds_polozky.GetItemDecimal(i, "pocet", 0);
                // A zero count or quantity counts as 1, so ks is never zero and the unit-price
                // division below cannot divide by zero.
                if (pocet == 0)
                    pocet = 1;

                decimal mnozstvi = ds_polozky.GetItemDecimal(i, "mnozstvi", 0);
                if (mnozstvi == 0)
                    mnozstvi = 1;

                decimal cena_jed = ds_polozky.GetItemDecimal(i, "cena_jednotkova", 0);
                decimal ks = pocet;
                // Quantity multiplies the count only when a unit price exists. For example, pocet
                // 2, mnozstvi 3, cena_jednotkova 10 and cena_var 60 give ks 6 and a unit price of
                // 10. With cena_jednotkova 0 they give ks 2 and a unit price of 30.
                if (cena_jed != 0)
                    ks *= mnozstvi;
                ((INrsInstance)fv).Entries.SetItem<string>(polozkaId, "nazev", ds_polozky.GetItemString(i, "nazev"));
                ((INrsInstance)fv).Entries.SetItem<decimal>(polozkaId, "pocet", ks);

                // The query's kod_dph is a record number whose kod_dph attribute holds the code
                // text. The rate for that code is then looked up on the invoice's DUZP date.
                polozkaKodDph = ds_polozky.GetItemInt32(i, "kod_dph");
                polozkaKodDphValue = SqlSelect.GetAttributeString(SqlSelect.GetClassNumber(polozkaKodDph), polozkaKodDph, "kod_dph", false);

                ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Entries, polozkaId, "kod_dph", polozkaKodDphValue);
                ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Entries, polozkaId, "sazba_dph", this._GetSazbaDPH(polozkaKodDphValue, duzp));
                ((INrsInstance)fv).Entries.SetItem<decimal>(polozkaId, cenaJednotkovaDphAtribut, ds_polozky.GetItemDecimal(i, "cena_zaklad", 0) / ks);

                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Entries, polozkaId, "kontace", ds_polozky.GetItem<int?>(i, "kontace"));
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Entries, polozkaId, "utvar", z.Master.GetItem<int?>(0, "utvar_vynosu"));
                ((INrsInstance)fv).Entries.SetItem<int>(polozkaId, "obchodni_pripad", zakazka);
                ((INrsInstance)fv).EntriesRelations.AddRelation(22320, zakazka, polozkaId);
                // Sum of the base prices of this job's lines. It serves as the discount base and
                // must not stay zero.
                zakladTotal += ds_polozky.GetItemDecimal(i, "cena_zaklad", 0);
                int odvedeni = ds_polozky.GetItemInt32(i, "odvedeni", 0);
                ((INrsInstance)fv).EntriesRelations.AddRelation(23004, odvedeni, polozkaId);
                // Flags the evidence row as invoiced directly in the database, before the invoice
                // lines are saved.
                SqlSelect.ExecuteNonQuery("UPDATE lcs.evidence SET vyuc_fak = 'A' WHERE cislo_nonsubjektu=" + Format.ToSql(odvedeni));
                // Only the job's first line carries the job's hmotnost as netto, and only when
                // that weight is positive.
                if (i == 0)
                {
                    decimal netto = SqlSelect.GetAttributeDecimal(22017, zakazka, "hmotnost", false, 0);
                    if (netto > 0)
                        ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Entries, polozkaId, "netto", netto);
                }
            }
            // Also reached when the job has no billable evidence rows, because the total then
            // stays 0.
            if (zakladTotal == 0)
                Message.ErrorWithContext(z.ClassNumber, z.FolderNumber, zakazka, "Fakturovaná cena zakázky je nulová!");

            decimal sleva = z.Master.GetItemDecimal(0, "sleva", 0);
            // A discount line is added only for a non-zero discount when the customer's flag is
            // not "A". Example: sleva 5 and zakladTotal 1000 give a name ending in ": 5.00%" and a
            // unit price of -5 / 100 * 1000 = -50.
            if (sleva != 0 && !Dobropisovat_slevy.Equals("A"))
            {
                polozkaId = ((INrsInstance)fv).NewEntry();
                // The name is built from records related to the billing organization through
                // relation 22201, joined by commas. A fixed text is used when that result is
                // empty.
                string nazevSlevy = this.fg_list_vztah_zleva(org, 22201, "N");
                if (string.IsNullOrEmpty(nazevSlevy))
                    nazevSlevy = "Sleva za stabilnost odběru";
                ((INrsInstance)fv).Entries.SetItem<string>(polozkaId, "nazev", nazevSlevy + ": " + sleva.ToString("#0.00") + "%");
                ((INrsInstance)fv).Entries.SetItem<int>(polozkaId, "pocet", 1);
                // Without a configured VAT record, the discount line gets no VAT code and a rate
                // of 0.
                polozkaKodDph = z.Configuration.GetItem<int>("dph_pro_slevu", 0);
                if (polozkaKodDph > 0)
                {
                    polozkaKodDphValue = SqlSelect.GetAttributeString(SqlSelect.GetClassNumber(polozkaKodDph), polozkaKodDph, "kod_dph", false);
                    ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Entries, polozkaId, "kod_dph", polozkaKodDphValue);
                    ((INrsInstance)fv).DataContainer.SetItem(((INrsInstance)fv).Entries, polozkaId, "sazba_dph", this._GetSazbaDPH(polozkaKodDphValue, duzp));
                }
                else
                {
                    ((INrsInstance)fv).Entries.SetNull(polozkaId, "kod_dph");
                    ((INrsInstance)fv).Entries.SetItem<int>(polozkaId, "sazba_dph", 0);
                }
                ((INrsInstance)fv).Entries.SetItem<decimal>(polozkaId, cenaJednotkovaDphAtribut, -sleva / 100 * zakladTotal);
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Entries, polozkaId, "kontace", z.Configuration.GetItem<int>("ucet_pro_slevu"));
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Entries, polozkaId, "utvar", z.Configuration.GetItem<int>("utvar_pro_slevu"));
                ((INrsInstance)fv).EntriesRelations.AddRelation(22320, zakazka, polozkaId);
            }

            // Saved before the advance-invoice links and the job updates below.
            fv.RecalcDocument();
            ((INrsInstance)fv).Update();

            //přidat zaloáky na fakturu(PP)
            int poradac_zaloh_id = z.Configuration.GetItem<int>("poradac_zaloh_faktur");
            // Issued invoices of this job in the configured advance folder are linked to the
            // header on the minus side of relation 1261.
            sql = "select cislo_subjektu from lcs.faktura_vydana_hlavicka where obchodni_pripad =" + Format.ToSql(zakazka) + " and cislo_poradace =" + Format.ToSql(poradac_zaloh_id);
            Int32Array pp;
            polozek = SqlSelect.GetInt32Array(sql, out pp);
            for (int i = 0; i < polozek; i++)
                ((INrsInstance)fv).MasterRelations.AddRelation(1261, pp[i], RelationSide.Minus);

            // Marks the job as billed ('2'), dated today and finished, then saves and archives it.
            // Setting datum_fak keeps the job out of Init's open-jobs query later.
            z.Master.SetItem<string>(0, "stav_fakturace", "2");
            z.Master.SetItem<DateTime>(0, "datum_fak", Globals.GetDate());
            z.SetStavZakazky(StavZakazky.Ukonceno);
            z.Update();

            ZakazkyInst.Archivace(zakazka, this);
        }

        /// <summary>
        /// Recalculates, saves and adds the invoice to ResultSet only when it has at least one
        /// line; otherwise only a warning is issued.
        /// </summary>
        private void _UkonciFakturu(IPvdInst fv)
        {
            if (((INrsInstance)fv).Entries.RowCount() > 0)
            {
                fv.RecalcDocument();
                ((INrsInstance)fv).Update();
                ResultSet.Add(((INrsInstance)fv).RecordNumber);
            }
            else
            {
                Message.Warning("Vygenerovaná faktura neobsahuje žádné položky a nebude uložena.");
            }
        }


        /// <summary>
        /// Joins with commas the names (nazref "N") or references (any other value) of records on
        /// the minus side of a relation for one subject. Example: names A, null and C give "A,,C";
        /// no records give an empty string.
        /// </summary>
        private string fg_list_vztah_zleva(int cislo_subjektu, int cislo_vztahu, string nazref)
        {
            string nazev = string.Empty;
            string nazevZaznamu;

            Int32Array outfields;
            SqlSelect.GetRecordsForRelation(cislo_vztahu, cislo_subjektu, RelationSide.Minus, out outfields);
            for (int i = 0; i < outfields.Count; i++)
            {
                if (nazref == "N")
                    nazevZaznamu = SqlSelect.GetName(outfields[i]);
                else
                    nazevZaznamu = SqlSelect.GetReference(outfields[i]);
                if (String.IsNullOrEmpty(nazevZaznamu))
                    nazevZaznamu = string.Empty;
                nazev += nazevZaznamu + ",";
            }
            // Drops the trailing comma added after the last record.
            if (nazev.Length > 0)
                nazev = nazev.Remove(nazev.Length - 1, 1);
            return nazev;
        }

        /// <summary>
        /// Runs lcs.nsp_get_sazba_dph for the code and date. The rate is used only when exactly one
        /// row comes back; otherwise the result is 0.
        /// </summary>
        private decimal _GetSazbaDPH(string kod_dph, DateTime duzp)
        {
            decimal s_dph = 0;
            Datastore ds_sazbadph = VD.VD.SqlSelect_CreateDatastore("execute lcs.nsp_get_sazba_dph", "@kod_dph,string,@datum,datetime");
            int rows = ds_sazbadph.Retrieve(new object[] { kod_dph, duzp });
            if (rows == 1)
            {
                s_dph = Datastore.GetItemDecimal(ds_sazbadph.Rows[0], "sazba_dph", 0);
            }
            return s_dph;
        }

        /// <summary>
        /// Treats an organization as domestic when its country equals the country of the own
        /// organization.
        /// </summary>
        private bool _IsTuzemskaOrg(int organizace)
        {
            //načíst id tuzemska z org. vlastní
            Int32Array zeme;
            // The aggregate yields one row, holding 0 when no own organization has a country; that
            // zero is reported as an error.
            int count = SqlSelect.GetInt32Array("SELECT isnull(max(zeme),0) zeme FROM lcs.organizace_vlastni WHERE zeme IS NOT NULL", out zeme);
            if (count != 1 || zeme[0] == 0)
            {
                Message.Error("Nepodařilo se nalézt Zemi vlastníka, reprezentující Tuzemsko, nebo bylo naopak nepředpokládaně nalezeno více různých Zemí.");
            }
            // An organization without a zeme attribute receives the domestic country as the
            // default, so it counts as domestic.
            int tuzemsko = zeme[0];

            //načíst id země organizace
            int zemeVlastni = SqlSelect.GetAttributeInt32(12, organizace, "zeme", false, tuzemsko);

            //vrátit true pokud jsou ze stejné země
            return tuzemsko == zemeVlastni;
        }

        /// <summary>
        /// Copies the organization's billing settings onto the header: the organization relation,
        /// the own bank connection, the due date and the penalty function.
        /// </summary>
        private void _PrenosOrganizace(IPvdInst fv, int zakaznik)
        {
            ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Master, 0, "organizace", zakaznik);
            int classNumber = SqlSelect.GetClassNumber(zakaznik);
            int bankovni_spojeni = 0;
            // The bank connection is looked up only for class 12 records, taking the first record
            // on the minus side of relation 1605.
            if (classNumber == 12)
            {
                Int32Array outfields;
                if (SqlSelect.GetRecordsForRelation(1605, zakaznik, RelationSide.Minus, out outfields) > 0)
                    bankovni_spojeni = outfields[0];
            }
            if (bankovni_spojeni > 0)
            {
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Master, 0, "cislo_ban_spoj_vlastni_pp", bankovni_spojeni);
            }

            // A positive payment term in days sets the due date from datum_porizeni; a term of 14
            // adds 14 days. A zero term leaves the due date unchanged.
            int splatnost = SqlSelect.GetInt32("select isnull(faktor_splatno_poh,0) from lcs.organizace where cislo_subjektu =" + Format.ToSql(zakaznik));
            if (splatnost > 0)
            {
                DateTime porizeni = ((INrsInstance)fv).Master.GetItemDateTime(0, "datum_porizeni");
                ((INrsInstance)fv).Master.SetItem<DateTime>(0, "datum_splatnosti", porizeni.AddDays(splatnost));
            }

            // The customer's skonto_fce is tried first. For a class 12 record without one, the
            // first subject related through relation 5896 whose upper-cased name matches the
            // query's LIKE pattern is used instead.
            int skonto_fce = SqlSelect.GetInt32("select max(skonto_fce) from lcs.zakaznik where organizace =" + Format.ToSql(zakaznik), 0);
            if (skonto_fce == 0 && classNumber == 12)
            {
                string sql = "select top 1 v.cislo_vztaz_subjektu from lcs.vztahysubjektu v join lcs.subjekty s on s.cislo_subjektu = v.cislo_vztaz_subjektu and upper(s.nazev_subjektu) like '%SYNEBEX%' where v.cislo_vztahu = 5896 and v.cislo_subjektu = " + Format.ToSql(zakaznik);
                skonto_fce = SqlSelect.GetInt32(sql, 0);
            }

            // When no function is found, the relation is explicitly set to null.
            if (skonto_fce > 0)
            {
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Master, 0, "cislo_penal_fce", skonto_fce);
            }
            else
            {
                ((INrsInstance)fv).DataContainer.SetRelation(((INrsInstance)fv).Master, 0, "cislo_penal_fce", null);
            }
        }
    }
}
