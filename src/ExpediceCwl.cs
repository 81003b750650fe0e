/*
 * Ships a selection of production orders, keyed by the order key `coalesce(c_objednavky,
 * reference_subjektu)`. Init resolves and validates the selection, fills `_Zakazky`, `_Objednavky`
 * and `_MinCena`, and runs sub-dialogs per order. It marks the parameters ready only when
 * `_FakturovatDopravu` finds no freight to bill. `expedice` then works in one transaction: it
 * creates a delivery-note record per order key, tops orders up to the minimum price, adds freight
 * once and stamps each order as shipped. Done takes the delivery-note numbers collected in
 * ResultSet, archives them, flags the orders for delivery-note printing and offers printing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Noris.LCS.Base.WorkflowObjects;
using Noris.LCS.Base.CowleyObjects;
using Noris.LCS.Base.UtilityObjects;
using Noris.LCS.Interface;

using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Synebex
{
    class ExpediceCwl : Noris.Srv.NrsCowley
    {
        /// <summary>
        /// Distinct order keys of the selected orders, filled in Init; expedice creates one
        /// delivery-note record per entry.
        /// </summary>
        private Noris.Srv.StringArray _Objednavky;

        /// <summary>
        /// Record numbers of the selected orders, resolved in Init and read by every later step, so
        /// Init must run before SetParams, `expedice` and Done.
        /// </summary>
        private Noris.Srv.Int32Array _Zakazky;

        /// <summary>
        /// Returns true only when freight is to be billed. Both freight flags (on the order and on
        /// the delivery method) must be "A", `mez_pro_fakturaci_dopravy` must be positive, and the
        /// converted freight base must stay below that threshold. As a side effect it sets
        /// `_MinCena`, which `expedice` needs even when the method returns false early.
        /// </summary>
        private bool _FakturovatDopravu()
        {
            bool ValidateOK = false;

            Noris.Srv.Datastore ds;
            // Reads only the first order, which relies on Init having already rejected selections
            // with different billing addresses, delivery methods or freight settings.
            string Select = @"SELECT z.fakturovat_dopravu fakturovat_dopravu_zakazka, d.fakturovat_dopravu fakturovat_dopravu_dodani, f.mez_pro_fakturaci_dopravy, f.minimalni_cena_zakazky, z.fakturovat_na zakaznik
FROM lcs.zakazky z
LEFT OUTER JOIN lcs.zakaznik f on f.organizace = z.fakturovat_na
LEFT OUTER JOIN lcs.dodani d ON d.cislo_subjektu = z.zpusob_dodani
WHERE z.cislo_subjektu = (" + Format.ToSql(_Zakazky[0]) + ")";
            ds = VD.VD.SqlSelect_CreateDatastore(Select);

            ds.Retrieve();

            // Set before the early returns, so the minimum price is known whatever the freight
            // flags say.
            _MinCena = ds.GetItemDecimal(0, "minimalni_cena_zakazky", 0);

            if ("A" != ds.GetItemString(0, "fakturovat_dopravu_zakazka", "")) return ValidateOK;
            if ("A" != ds.GetItemString(0, "fakturovat_dopravu_dodani", "")) return ValidateOK;

            int minCinost = ds.GetItemInt32(0, "mez_pro_fakturaci_dopravy", 0);
            if (minCinost > 0)
            {
                Select = @"SELECT sum(e.cena_var) cena_celkem
FROM lcs.zakazky z
JOIN lcs.evidence e  ON e.zakazka = z.cislo_subjektu
JOIN lcs.polozky_hlavicka p ON e.polozka = p.cislo_subjektu AND p.fakturovat ='A'
WHERE z.cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
                // Sums cena_var of billable evidence rows (fakturovat = 'A') over all selected
                // orders, not just the first.
                decimal cenaZakazek = SqlSelect.GetDecimal(Select);

                // Counts distinct order keys, so each order contributes one minimum price to the
                // base.
                int pocetObjednavek = SqlSelect.GetInt32("select count(distinct coalesce(c_objednavky, reference_subjektu)) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")");

                // The base is the larger of the real price and the summed minimum prices. For
                // example, with cenaZakazek 800, _MinCena 500 and 2 orders, the base is max(800,
                // 1000) = 1000.
                decimal dopravneZakladno = Math.Max(cenaZakazek, _MinCena * pocetObjednavek);

                int zakaznik = ds.GetItemInt32(0, "zakaznik", 0);
                string menaZakaznika = Globals.GetKodMenyZakaznika(zakaznik);

                // Conversion happens only when the customer's currency differs from the main
                // currency, compared case-insensitively.
                if (!menaZakaznika.ToUpper().Equals(Noris.Repo.SystemConfig.CurrentInfo.MainCurrencyCode.ToUpper()))
                {
                    Select = "select top 1 datum_listku, pocet_meny, kurz from lcs.kurzovy_listek where kod_kurzu = 'PK' and kod_meny=" + Format.ToSql(menaZakaznika);
                    Select += " order by datum_listku desc";//dale se neresi datum, pokud je zakazka na kurz starsi nez je datum aktualizace kurzu (zjistil jsem, ze system asi aktualizuje nejeden den dopredu a pakdpotom nekde nexistuje kurz).

                    ds = VD.VD.SqlSelect_CreateDatastore(Select);
                    int retrieved = ds.Retrieve();
                    if (ds.RowCount() == 0)     //varovani, ze nenalezen kurz (preci neukoncime Ok operaci)
                    {
                        Message.Warning("Nepodařilo se dohledat kurz měny.");
                    }
                    else
                    {
                        int pocetMeny = ds.GetItemInt32(0, "pocet_meny", 1);
                        decimal kurz = ds.GetItemDecimal(0, "kurz", 1);
                        // Converts the base to main currency as amount × kurz / pocet_meny. For
                        // example, 1000 at kurz 25 for 1 unit gives 25000, which is then compared
                        // with the threshold in main currency.
                        dopravneZakladno = dopravneZakladno * kurz / pocetMeny;
                    }
                }

                // A base at or above the threshold leaves the result false, so freight is billed
                // only for small shipments.
                if (dopravneZakladno < minCinost) ValidateOK = true;
            }

            return ValidateOK;
        }

        protected override void Init(Noris.Srv.NrsCowley.InitEventArgs e)
        {
            if (this.RecordNumbersClassNumber == 22296) //jsou vybrány zakázky
            {
                // Here RecordNumbers are operation rows of lcs.operace_postupu, mapped to their
                // distinct orders; `distinct` removes duplicates when several operations of one
                // order are selected.
                SqlSelect.GetInt32Array("select distinct zakazka from lcs.operace_postupu where cislo_nonsubjektu in (" + Format.ToSql(this.RecordNumbers) + ")", out _Zakazky);
            }
            else
            {
                _Zakazky = this.RecordNumbers;
            }

            // Each check below is skipped in order only if the preceding Message.Error does not
            // end processing; Zakaznici[0] and DodaciAdresy[0] are read later on that assumption.
            if (_Zakazky.Count == 0) Message.Error("Musí být vybrána alespoň jedna zakázka.");

            Int32Array Zakaznici;
            string Select = "select distinct zakaznik from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            // The returned count of distinct customers must not exceed one; Zakaznici[0] is used
            // later to read the customer's joint-billing setting.
            if (SqlSelect.GetInt32Array(Select, out Zakaznici) > 1) Message.Error("Vybrané zakázky patří k různým zákazníkům.");

            Select = "select count(distinct fakturovat_na) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            if (SqlSelect.GetInt32(Select) > 1) Message.Error("Vybrané zakázky mají různé fakturační adresy.");

            Select = "select distinct stocky_do from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            Int32Array DodaciAdresy;
            // DodaciAdresy[0] is later used to find other unshipped orders to the same delivery
            // address.
            if (SqlSelect.GetInt32Array(Select, out DodaciAdresy) > 1) Message.Error("Vybrané zakázky mají různé dodací adresy.");

            Select = "select count(distinct zpusob_dodani) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            if (SqlSelect.GetInt32(Select) > 1) Message.Error("Vybrané zakázky mají různé způsoby dodání.");

            Select = "select count(distinct fakturovat_dopravu) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            if (SqlSelect.GetInt32(Select) > 1) Message.Error("Vybrané zakázky mají různě nastavenou fakturaci dopravy.");

            Select = "select distinct reference_subjektu from lcs.zakazky where datum_exp is not null and cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            StringArray already;
            // Orders with a filled datum_exp have already been shipped; their references are
            // listed in the message through %0.
            if (SqlSelect.GetStringArray(Select, out already) > 0) Message.Error("Některé vybrané zakázky (%0) již byly expedovány.", already.ToString());

            // Orders without c_objednavky fall back to their own reference, so each such order
            // forms its own order key and later its own delivery-note record.
            Select = "select distinct coalesce(c_objednavky, reference_subjektu) from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(_Zakazky) + ")";
            SqlSelect.GetStringArray(Select, out _Objednavky);

            // Defaults to "A" when the customer has no value, so the joint-billing check runs
            // unless it is explicitly switched off.
            string KontrolaSpolecneFakturace = SqlSelect.GetString("select kontrola_spolecne_fakturace from lcs.zakaznik where organizace =" + Format.ToSql(Zakaznici[0]), "A");
            if (KontrolaSpolecneFakturace == "A")
            {
                foreach (string objednavka in _Objednavky)
                {
                    // Looks for orders with the same order key and delivery address that are
                    // outside the selection and have stav_zakazky below '40'; the comparison is on
                    // strings.
                    Select = @"SELECT z.reference_subjektu, z.stav_zakazky, o.nazev 
FROM lcs.zakazky z 
LEFT OUTER JOIN lcs.operace_postupu o ON o.cislo_nonsubjektu = z.aktualni_operace
WHERE coalesce(z.c_objednavky, z.reference_subjektu) =  " + Format.ToSql(objednavka) + @"
AND z.stocky_do = " + Format.ToSql(DodaciAdresy[0]) + @"
AND z.stav_zakazky < '40'
AND z.cislo_subjektu not in (" + Format.ToSql(_Zakazky) + ")";

                    Noris.Srv.Datastore ds = VD.VD.SqlSelect_CreateDatastore(Select);
                    if (ds.Retrieve() > 0)
                    {
                        string message = Message.GetMessage("K objednávce '%0' existují další neexpedované zakázky:\r\n", objednavka);
                        for (int i = 0; i < ds.RowCount(); i++)
                        {
                            message += Message.GetMessage("Zakázka %0 ve stavu %1 na operaci %2 \r\n", ds.GetItemString(i, "reference_subjektu"), Noris.Repo.EditStyles.GetDisplayValue("stav_zakazky_synebex", ds.GetItemString(i, "stav_zakazky")), ds.GetItemString(i, "nazev"));
                        }
                        message += "Chete pokračovat v expedici bez těchto zakázek?";
                        // Any answer other than 0 stops the whole process; answer 0 continues
                        // shipping without the listed orders.
                        int result = ModalWindows.YesNo(0, message);
                        if (result != 0) Message.StopProcess();
                    }
                }
            }


            // Each order must be in the VeVyrobe state. It gets a dialog when it still has
            // unsettled lump-sum items, and the pre-calculation check when it is not yet marked as
            // checked.
            for (int i = 0; i < _Zakazky.Count; i++)
            {
                ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.VeVyrobe }, _Zakazky[i]);

                int ClassNumber1 = SqlSelect.GetClassNumber(_Zakazky[i]);
                int FolderNumberFolder = SqlSelect.GetFolderNumber(_Zakazky[i]);

                List<ZakazkyInst.pair> PauzyNeodvedene;
                if (ZakazkyInst.NeodvedenePausaly(_Zakazky[i], out PauzyNeodvedene) > 0)
                {
                    using INrsCowley OdvedeniPausCowley = Noris.Srv.NrsCowley.GetCowley(ClassNumber1, "OdvedeniPausalnichPolozek", FolderNumberFolder, false);

                    // Passes this cowley as the parent, so the lump-sum dialog runs nested inside
                    // this one.
                    OdvedeniPausCowley.Initialize(_Zakazky[i], this);
                    OdvedeniPausCowley.RunDialog();
                }

                // Runs the pre-calculation check cowley (`kontrola_predkalkulace`)
                // non-interactively for an order that is not yet marked as checked.
                if (!ZakazkyInst.Zkontrolovano(_Zakazky[i]))
                {
                    using INrsCowley CowleyObject = Noris.Srv.NrsCowley.GetCowley(ClassNumber1, "kontrola_predkalkulace", FolderNumberFolder, true);
                    CowleyObject.Initialize(_Zakazky[i], this);
                    CowleyObject.Run();
                }

                // Checked again after the inner cowley, because that cowley may have marked the
                // order as checked; only orders still unchecked trigger the question.
                if (!ZakazkyInst.Zkontrolovano(_Zakazky[i]))
                {
                    int antw = ModalWindows.YesNo(0, "Zakázka %0 neprošla kontrolou vůči předkalkulaci, chcete opravdu pokračovat v expedici?", SqlSelect.GetReference(_Zakazky[i]));
                    if (antw != 0) Message.StopProcess();
                }
            }

            // ParamsOK is set to true only when no freight is to be billed; otherwise it is left
            // as it was, and the freight price is read later from Params.cena_dopravy.
            if (!_FakturovatDopravu())
                ParamsOK = true;
        }

        /// <summary>
        /// The whole shipment runs in one transaction: SetComplete is reached only without an
        /// exception, and End in finally closes the transaction either way.
        /// </summary>
        public void expedice()
        {
            Int32Array zakazky;
            string zakazkyListString = Format.ToSql(_Zakazky);
            string Select;

            try
            {
                DbTransaction.Current.Begin();

                for (int i = 0; i < _Objednavky.Count; i++)
                {
                    int ModuleNumber = 0;
                    decimal values;
                    // Creates a new record named after the order key; its RecordNumber is read
                    // after Update and stored in ResultSet, which Done later archives and prints.
                    using (Noris.Srv.INrsInstance DodLst_NrsInstance = Noris.Srv.NrsInstance.GetInstance(22397, 22363)) // dodaci_listek
                    {
                        DodLst_NrsInstance.Reset();
                        DodLst_NrsInstance.Name = _Objednavky[i];
                        DodLst_NrsInstance.Update();
                        ModuleNumber = DodLst_NrsInstance.RecordNumber;
                    }
                    ResultSet.Add(ModuleNumber);

                    values = 0;

                    // Picks the selected orders belonging to the current order key; orders of the
                    // same key outside the selection are not included.
                    Select = "select z.cislo_subjektu from lcs.zakazky z where coalesce(z.c_objednavky, z.reference_subjektu) = " + Format.ToSql(_Objednavky[i]) + " and z.cislo_subjektu in (" + zakazkyListString + ")";
                    SqlSelect.GetInt32Array(Select, out zakazky);
                    for (int i2 = 0; i2 < zakazky.Count; i2++)
                    {
                        int zakazkaNum = zakazky[i2];

                        Select = @"SELECT sum(lcs.evidence.cena_var) FROM lcs.evidence LEFT OUTER JOIN lcs.polozky_hlavicka ON lcs.evidence.polozka =  lcs.polozky_hlavicka.cislo_subjektu WHERE lcs.polozky_hlavicka.fakturovat ='A' and lcs.evidence.zakazka =" + Format.ToSql(zakazkaNum);

                        // Billable price of this single order, defaulting to 0 when it has no
                        // billable evidence.
                        values = SqlSelect.GetDecimal(Select, 0);

                        using (ZakazkyInst Zakazka = (ZakazkyInst)Noris.Srv.NrsInstance.GetInstance(Noris.Srv.SqlSelect.GetClassNumber(zakazkaNum), Noris.Srv.SqlSelect.GetFolderNumber(zakazkaNum)))
                        {
                            Zakazka.Retrieve(zakazkaNum);
                            int vyrobek = Noris.Srv.SqlSelect.GetFolderNumber(Zakazka.Master.GetItemInt32(0, "vyrobek"));
                            // Orders whose product lies in that one folder are exempt. Any other
                            // order below the minimum gets a price-locked item worth the
                            // difference; for example, _MinCena 500 and values 320 add 180.
                            if ((vyrobek != 22308) && (values < _MinCena))
                            {
                                using (OdvedeniOperaceInst Odv = (OdvedeniOperaceInst)Noris.Srv.NrsInstance.GetInstance(22018, 22012))
                                {   //doplněnej minimálních cen
                                    int polozka = Zakazka.Configuration.GetItem<int>("polozka_pro_min_cenu", 0);
                                    // The item comes from the order configuration; 0 means it is
                                    // not configured.
                                    if (polozka == 0) Message.Error("V konfiguraci zakázek není uvedena položka pro minimální cenu zakázky.");

                                    Odv.Reset();
                                    Odv.DataContainer.SetRelation(Odv.Master, 0, "operace_postupu", Zakazka.Master.GetItem<int?>(0, "aktualni_operace"));
                                    Odv.DataContainer.SetRelation(Odv.Master, 0, "zakazka", zakazkaNum);
                                    Odv.DataContainer.SetRelation(Odv.Master, 0, "polozka", polozka);
                                    Odv.DataContainer.SetRelation(Odv.Master, 0, "zamestnanec", gCache.UserNumber);
                                    Odv.DataContainer.SetItem(Odv.Master, 0, "mnozstvi", 1m);
                                    Odv.DataContainer.SetItem(Odv.Master, 0, "cena_var", _MinCena - values);
                                    Odv.DataContainer.SetItem(Odv.Master, 0, "zamek_ceny", "A");
                                    Odv.DataContainer.SetItem(Odv.Master, 0, "vyuc_fak", "C");
                                    Odv.Update();
                                }

                                Message.WarningWithContext(Zakazka.ClassNumber, Zakazka.FolderNumber, zakazkaNum,
                                    "Cena zakázky %2 byla dorovnána na minimální cenu (%0) položkou s hodnotou %1.", _MinCena, _MinCena - values, Zakazka.Reference);
                            } // konec doplňování minimání ceny

                            // True only for the last order of the last order key, so freight is
                            // added at most once per shipment.
                            if ((i == _Objednavky.Count - 1) && (i2 == zakazky.Count - 1))
                            {
                                //odvedeni dopravneho
                                decimal dopravne = Params.GetItemDecimal(0, "cena_dopravy", 0);
                                // A freight price of 0 or less adds no freight item.
                                if (dopravne > 0)
                                {
                                    using (OdvedeniOperaceInst Odv = (OdvedeniOperaceInst)Noris.Srv.NrsInstance.GetInstance(22018, 22012))
                                    {
                                        int polozka = Zakazka.Configuration.GetItem<int>("polozka_pro_dopravne", 0);
                                        if (polozka == 0) Message.Error("V konfiguraci zakázek není uvedena položka pro dopravné.");

                                        Odv.Reset();
                                        Odv.DataContainer.SetRelation(Odv.Master, 0, "operace_postupu", Zakazka.Master.GetItem<int?>(0, "aktualni_operace"));
                                        Odv.DataContainer.SetRelation(Odv.Master, 0, "zakazka", zakazkaNum);
                                        Odv.DataContainer.SetRelation(Odv.Master, 0, "polozka", polozka);
                                        Odv.DataContainer.SetRelation(Odv.Master, 0, "zamestnanec", gCache.UserNumber);
                                        Odv.DataContainer.SetItem(Odv.Master, 0, "mnozstvi", dopravne);
                                        Odv.DataContainer.SetItem(Odv.Master, 0, "cena_var", dopravne);
                                        Odv.DataContainer.SetItem(Odv.Master, 0, "zamek_ceny", "A");
                                        Odv.DataContainer.SetItem(Odv.Master, 0, "vyuc_fak", "C");
                                        Odv.Update();

                                    }
                                }

                                //dodatečně zprávi na nutnosti objednat dopravu
                                int zakaznik = Zakazka.Master.GetItemInt32(0, "zakaznik");
                                // max() picks one value if several rows match; a missing customer
                                // yields "" and no warning.
                                if (SqlSelect.GetString("select max(avizovat_dopravu) from lcs.zakaznik where organizace=" + Format.ToSql(zakaznik), "").Equals("A"))
                                {
                                    Message.Warning("Je třeba zákazníka informovat o způsobu a datu dopravy.");
                                }

                            }


                            // Every processed order is stamped with the shipping date, the current
                            // user and the delivery-note record of its order key.
                            Zakazka.DataContainer.SetItem(Zakazka.Master, 0, "datum_exp", Noris.LCS.Base.Globals.GetDate());
                            Zakazka.DataContainer.SetRelation(Zakazka.Master, 0, "expedoval", gCache.UserNumber);
                            Zakazka.DataContainer.SetRelation(Zakazka.Master, 0, "dodaci_list", ModuleNumber);
                            // Weight is computed only when empty, so a manually entered weight is
                            // kept.
                            if (Zakazka.Master.IsNull(0, "hmotnost"))
                            {
                                // Weight is quantity × count × merna_hmotnost over evidence rows
                                // marked for shipping, divided by 1000; a null quantity or count
                                // counts as 1.
                                Select = @"SELECT sum (isnull(e.mnozstvi, 1) * isnull(e.pocet, 1) * p.merna_hmotnost)/1000.0 hmotnost
FROM lcs.evidence e
LEFT OUTER JOIN lcs.polozky_hlavicka  p ON e.polozka = p.cislo_subjektu
WHERE e.expedice = 'A'
AND e.zakazka = " + Format.ToSql(zakazkaNum);
                                decimal Hmotnost = SqlSelect.GetDecimal(Select);
                                Zakazka.DataContainer.SetItem(Zakazka.Master, 0, "hmotnost", Hmotnost);
                            }
                            // The state is set before Update, so the state change is saved in the
                            // same write as the shipping data.
                            Zakazka.SetStavZakazky(StavZakazky.Expedovano);
                            Zakazka.Update();

                        }
                    }
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Minimum price per order, set by `_FakturovatDopravu` during Init and used by expedice
        /// for the top-up and by the freight base.
        /// </summary>
        private decimal _MinCena = 0;

        /// <summary>
        /// Takes the customer of the first order and fills Params.mena with that customer's
        /// currency code; a missing customer (0) leaves mena unset.
        /// </summary>
        protected override void SetParams(Noris.Srv.NrsCowley.SetParamsEventArgs e)
        {
            int aduredan = SqlSelect.GetAttributeInt32(SqlSelect.GetClassNumber(_Zakazky[0]), _Zakazky[0], "zakaznik", false, 0);
            if (aduredan > 0)
            {
                Params.SetItem<string>(0, "mena", Globals.GetKodMenyZakaznika(aduredan));
            }
        }

        protected override void Done(Noris.Srv.NrsCowley.DoneEventArgs e)
        {
            // Runs unless the audit result is YesButNotActed.
            if (e.AuditResult != AuditResult.YesButNotActed)
            {
                Int32Array resultSet = new Int32Array();

                using (Noris.Srv.INrsCowley Archivace = Noris.Srv.NrsCowley.GetCowley(22397, "ArchivaceDokladu", 22363, false))
                {
                    // Archives the delivery-note records gathered by expedice; the archive
                    // cowley's ResultSet replaces them for the update and printing below.
                    Archivace.Initialize(this.ResultSet, this);
                    Archivace.ParamsOK = true;
                    Archivace.Run();
                    resultSet = Archivace.ResultSet;
                }

                // Sets tisk_dodak on every order whose delivery note is linked, through that
                // relation, to an archived record.
                string Select = @"update lcs.zakazky set tisk_dodak = 'A' 
from lcs.zakazky
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 22394 and vs.cislo_vztaz_subjektu = lcs.zakazky.dodaci_list 
where vs.cislo_subjektu in (" + Format.ToSql(resultSet) + ")";
                int ret = SqlSelect.ExecuteNonQuery(Select);

                // Printing is offered only when at least one order was flagged.
                if (ret > 0)
                {
                    using (Noris.Srv.INrsCowley TiskDokumentu = Noris.Srv.NrsCowley.GetCowley(145, "print_pdf_documents", 0, false))
                    {
                        TiskDokumentu.Initialize(resultSet, this);
                        TiskDokumentu.RunDialog();
                        // The printer chosen in the print dialog is reused for the separator
                        // pages.
                        if (TiskDokumentu.ParamsOK)
                        {
                            string printer = TiskDokumentu.Params.GetItemString(0, "printer", "");

                            // vytisknutí proložek
                            Select = @"select z.dodaci_list, count(z.cislo_subjektu)
from lcs.zakazky z
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 22394 and vs.cislo_vztaz_subjektu = z.dodaci_list 
where vs.cislo_subjektu in (" + Format.ToSql(resultSet) + @")
group by z.dodaci_list
having count(z.cislo_subjektu) > 1";
                            Datastore ds = VD.VD.SqlSelect_CreateDatastore(Select);
                            if (ds.Retrieve() > 0)
                            {
                                // Answer 0 prints one separator per such delivery note, directly
                                // on the server printer with a single copy.
                                if (ModalWindows.YesNo(1, "Vytisknout proložky?") == 0)
                                {
                                    for (int i = 0; i < ds.RowCount(); i++)
                                    {
                                        var args = new Noris.Srv.PrintPages.PrintPagesArgs(22492);
                                        args.RecordNumbers = new Int32Array(new int[] { ds.GetItemInt32(i, "dodaci_list") });
                                        args.PrinterName = printer;
                                        args.Copies = 1;
                                        args.Action = Noris.Srv.PrintPages.PrintPagesArgs.ActionType.Print;
                                        args.ActiveSide = Noris.Srv.PrintPages.PrintPagesArgs.ActiveSideType.Server;
                                        args.DirectPrint = true;

                                        Noris.Srv.PrintPages.PrintTemplate(args, false);
                                    }
                                }
                            }


                        }
                    }
                }
            }
        }

    }
}
