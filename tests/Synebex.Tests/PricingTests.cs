/*
 * Tests posting of work on orders, pricing from customer price lists, pre-calculations and bulk
 * price-list functions. Tests that need a released order start from Released, which seeds Data and
 * then generates and releases the operations of order 30. Tests for the price-list functions take
 * Data alone. Forms and functions are driven by scripted command lists passed to Host.Start;
 * results are read back as SQL strings or searched for in the printed output. Several prices below
 * are derived from the seeded numbers: a posting costs pocet × (mnozstvi × measured price + piece
 * price).
 */
using System;
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Work recording and pricing: postings, price lists, pre-calculations.</summary>
    public class PricingTests
    {
        /// <summary>Order 30 "ve výrobě" of customer ACME (5) with operation 1 (workplace P1), items DESKA (area), MONTAZ (pieces),
        /// SOUCET (sum of the summed ones) and PAUSAL (flat rate on P1), and ACME's price list 80 for DESKA.</summary>
        internal const string Data = @"
insert into subjekty values (5,50,12,'ACME','Ácme'),(6,50,12,'BETA','Beta'),(10,22269,22269,'PRE','Předtisk'),(15,41,41,'PRAHA','Praha'),(20,22015,22015,'P1','Příprava'),
 (30,22017,22017,'Z001','Zakázka 1'),(60,22016,22016,'DESKA','Deska'),(61,22016,22016,'MONTAZ','Montáž'),(62,22016,22016,'PAUSAL','Paušál'),(63,22016,22016,'SOUCET','Součet'),
 (70,0,22039,'SF','Desky'),(80,22230,22301,'C1','Ceník desky');
insert into organizace (cislo_subjektu) values (5),(6); insert into skupiny_fakt (cislo_subjektu, soucet_na_fakture) values (70,'S'); insert into zakaznik (organizace, sleva) values (5, 10); insert into planovaci_skupina_22 (cislo_subjektu, poradi) values (10,10);
insert into pracoviste (cislo_subjektu,aktivni,skupina,poradi) values (20,'A',10,1);
insert into zakazky (cislo_subjektu,cislo_poradace,stav_zakazky,datum_prijeti,zakaznik) values (30,22017,'10','2026-12-01',5);
insert into etapa_zakazky (zakazka,vyrobni_etapa,expozitura,poradi,kolo_etapy,opakovani,oprava) values (30,10,15,10,2,1,'N');
insert into filters (nazev,cislo_tridy,podminka) values ('P1',22296,'lcs.operace_postupu.operace = 20'),('opravy',22018,'lcs.evidence.oprava = ''A''');
insert into polozky_hlavicka (cislo_subjektu,druh,fakturovat,plocha,stav,cena_merna,cena_kusova,kontrola,jednotka,souctovat,je_soucet,skupina_fakturace,podminka_pausalu) values
 (60,'M','A','A','A',2,10,'A','m2','A','N',70,null),(61,'M','A','N','A',null,100,'A','ks','N','N',70,null),(62,'L','A','N','A',null,50,'A','ks','N','N',70,1),
 (63,'M','A','N','A',1,null,'A','m2','N','A',70,null);
insert into zakazkovy_cenik_hlavicka_22 values (80,5,60,'m2');
insert into zakazkovy_cenik_polozka_22 (cislo_subjektu,cislo_radky,podminka,cena_merna,cena_kusova,datum_nove_ceny,nova_cena_merna,nova_cena_kusova) values
 (80,1,2,30,0,null,null,null),(80,2,null,3,5,'2026-11-01',4,6);
insert into vztahysubjektu values (22041,60,20),(22041,61,20),(22041,62,20),(22041,63,20);";

        /// <summary>
        /// Operations must be generated before release, and the form, posting and pre-calculation
        /// tests all rely on operation 1 that this creates.
        /// </summary>
        static Host Released()
        {
            var h = new Host(Data);
            h.Start("run 22017 GenerujPostup 30");
            h.Start("run 22017 UvolnitDoVyroby 30");
            return h;
        }

        [Fact]
        public void OdvedeniForm_FillsFromOperationAndItem_AndGuardsPriceAndState()
        {
            using var h = Released();
            // The first save has only the width and fails. With length 5 the quantity becomes 2 ×
            // 5 = 10, and the calculated price is 2 pieces × (10 × 2 + 10) = 60 from item 60's own
            // prices.
            string output = h.Start("form 22018 new", "rel operace_postupu 1", "rel polozka 60", "set sirka 2", "save", "set delka 5", "set pocet 2", "show", "save");
            Assert.Contains("CHYBA: Na odvedení operace nejsou korektně vyplněny rozměry.", output);
            // The stage round 2 is copied from the order's stage row.
            Assert.Contains("kolo_etapy = 2", output);
            Assert.Contains("cena_kalk = 60", output);
            // Order, workplace and stage come from operation 1; the unit comes from the item, and
            // new postings start as not invoiced, N.
            Assert.Equal("30|20|10|N|m2", h.Value("select zakazka||'|'||pracoviste||'|'||cast(mnozstvi as int)||'|'||vyuc_fak||'|'||jednotka from evidence"));

            // Clearing the sale price is refused; typing 99 locks the price and marks the posting
            // K. Releasing the lock and saving puts it back to N and empties the typed price.
            output = h.Start("form 22018 1", "set cena_var", "set cena_var 99", "show", "set zamek_ceny N", "show", "save");
            Assert.Contains("CHYBA: Cena prodejní musí být zadána!", output);
            Assert.Contains("zamek_ceny = A", output);
            Assert.Contains("vyuc_fak = K", output);
            Assert.Equal("N|", h.Value("select vyuc_fak||'|'||ifnull(cena_var,'') from evidence"));

            // State A protects the sale price and blocks deletion, and a posting already carried
            // into payroll (vyuc_mzdy A) cannot be deleted either.
            h.Sql("update evidence set vyuc_fak='A'");
            Assert.Contains("CHYBA: Položka cena_var je chráněna.", h.Start("form 22018 1", "set cena_var 5"));
            Assert.Contains("Záznam nelze modifikovat ani mazat.", h.Start("form 22018 1", "delete"));
            h.Sql("update evidence set vyuc_fak='N', vyuc_mzdy='A'");
            Assert.Contains("Záznam odvedení byl přenesený do mezd a nelze smazat.", h.Start("form 22018 1", "delete"));

            // Item 63 is a sum item: its quantity 20 is taken from the saved posting of summed
            // item 60, 10 per piece over 2 pieces.
            output = h.Start("form 22018 new", "rel operace_postupu 1", "rel polozka 63", "show");
            Assert.Contains("mnozstvi = 20", output);
            // An item whose unit is 'Měna' takes the customer's currency from org_odberatel as its
            // unit.
            h.Sql("update polozky_hlavicka set jednotka='Měna' where cislo_subjektu=61; insert into org_odberatel values (5,'EUR')");
            Assert.Contains("jednotka = EUR", h.Start("form 22018 new", "rel operace_postupu 1", "rel polozka 61", "show"));
        }

        [Fact]
        public void PrepocetKalkulaci_PricesFromThePriceListRowWhoseConditionMatches_AndItsNewPrice()
        {
            using var h = Released();
            // Three postings: item 60 with 2 pieces, the same as a repair with 1 piece, and 3
            // pieces of item 61, which no price list covers.
            h.Sql("insert into evidence (zakazka,operace_postupu,polozka,mnozstvi,pocet,vyuc_fak,vyuc_mzdy,zamek_ceny,oprava) values (30,1,60,10,2,'N','N','N','N'),(30,1,60,10,1,'N','N','N','A'),(30,1,61,null,3,'N','N','N','N');");
            h.Start("run 22017 prepocet_kalkulaci 30");
            // Worked example: the order date 2026-12-01 is past the new-price date 2026-11-01, so
            // row 2's new prices apply, 2 × (10 × 4 + 6) = 92. Calculated prices come from the
            // item: 2 × (10 × 2 + 10) = 60, 1 × 30 = 30 and 3 × 100 = 300. Every row is marked K.
            Assert.Equal("92|K|60,0|K|30,0|K|300", h.Value("select group_concat(cast(cena_var as int)||'|'||vyuc_fak||'|'||cast(cena_kalk as int)) from (select * from evidence order by cislo_nonsubjektu)"));
            // The repair posting matches filter 2 ('opravy'), so that filter's price-list row is
            // recorded as its condition.
            Assert.Equal("2", h.Value("select fakturacni_podminka from evidence where cislo_nonsubjektu=2"));
            h.Sql("update zakazky set datum_prijeti='2026-10-01'");
            h.Start("run 22017 prepocet_kalkulaci 30");
            // With the order dated before 2026-11-01 the old prices of row 2 are used: 2 × (10 × 3
            // + 5) = 70.
            Assert.Equal("70", h.Value("select cast(cena_var as int) from evidence where cislo_nonsubjektu=1"));
        }

        [Fact]
        public void OdvadeniOperaci_ListsAddsDuplicatesDeletesAndSavesPostings()
        {
            using var h = Released();
            // A 2 × 3 row is added and saved, then duplicated and edited. Refresh asks about the
            // unsaved change and 'a' answers yes; the second row is then deleted and the grid
            // saved again.
            string output = h.Start("run 22017 odvadeni_operaci 30", "menu add_item", "rel polozky 0 polozka 60", "set polozky 0 sirka 2", "set polozky 0 delka 3",
                "menu save", "select polozky 0", "menu duplicate_item", "set polozky 0 sirka 1", "set polozky 0 delka 1", "menu refresh", "a", "select polozky 1", "menu delete_item", "menu save", "show", "close");
            Assert.Contains("menu posli_dal (Pošli dál)", output);
            Assert.Contains("OTÁZKA: V přehledu jsou neuložené změny. Chcete uložit změny?", output);
            // A single posting is left, for employee 1 and item 60.
            Assert.Equal("1|1|60", h.Value("select count(*)||'|'||min(zamestnanec)||'|'||min(polozka) from evidence"));

            // Sending on is cancelled by the 'z' answer, so the current operation stays at 1.
            output = h.Start("run 22017 odvadeni_operaci 30", "menu add_item", "menu posli_dal", "z", "close");
            Assert.Contains("(z = zrušit)", output);
            Assert.Equal("1", h.Value("select aktualni_operace from zakazky"));
            // The function runs only in states 20 and 30, and release moved the order out of state
            // 10.
            h.Sql("update zakazky set stav_zakazky='10'");
            Assert.Contains("funkce je povolena jen ve stavu 20, 30", h.Start("run 22017 odvadeni_operaci 30"));
        }

        [Fact]
        public void OdvedeniPausalnichPolozek_AddsTheMissingFlatRates_AndRefusesWhileAnyIsMissing()
        {
            using var h = Released();
            // Closing without saving leaves flat-rate item 62 unposted, so the check reports it.
            Assert.Contains("CHYBA: Nebyly odvedeny všechny paušální operace!", h.Start("run 22017 OdvedeniPausalnichPolozek 30", "close"));
            h.Start("run 22017 OdvedeniPausalnichPolozek 30", "menu save", "close");
            // Saving writes the missing flat-rate posting for item 62 on operation 1; the third
            // run then finds nothing missing.
            Assert.Equal("62|1", h.Value("select polozka||'|'||operace_postupu from evidence"));
            Assert.DoesNotContain("CHYBA", h.Start("run 22017 OdvedeniPausalnichPolozek 30", "close"));
        }

        [Fact]
        public void ZakazkovyCenikForm_LookupCurrencyConditionAndNewPriceDate()
        {
            using var h = new Host(Data + "insert into org_odberatel values (6,'EUR');");
            // Customer 6 brings currency EUR. Two rows with the same filter 2 are refused, and a
            // past new-price date is refused. A future date with a new piece price is accepted,
            // and clearing the date warns that both new prices will be removed; finally the
            // customer is cleared.
            string output = h.Start("form 22301 new", "rel zakaznik 6", "lookup polozka", "rel polozka 61", "newrow", "rel EntriesTable 0 podminka 2", "newrow",
                "rel EntriesTable 1 podminka 2", "set EntriesTable 0 datum_nove_ceny 2020-01-01", "set EntriesTable 0 datum_nove_ceny 2099-01-01",
                "set EntriesTable 0 nova_cena_kusova 7", "set EntriesTable 0 datum_nove_ceny", "show", "rel zakaznik 0", "show");
            Assert.Contains("kod_meny = EUR", output);
            Assert.Contains("MONTAZ | Montáž", output);
            Assert.Contains("CHYBA: Filtr je již navázán na řádku s číslem pořadí 0", output);
            Assert.Contains("CHYBA: Nelze zadat prošlé datum", output);
            Assert.Contains("VAROVÁNÍ: Budou smazány atributy Nová cena měrná a Nová cena kusová", output);
            // Clearing the new-price date removed nova_cena_kusova, so it is no longer printed.
            Assert.DoesNotContain("nova_cena_kusova", output);
            // Only the last printed record, after the customer was cleared, is checked here: the
            // currency is gone, while the item's unit stays.
            string last = output.Substring(output.LastIndexOf("Třída"));
            Assert.DoesNotContain("kod_meny", last);
            Assert.Contains("jednotka = ks", last);
            // Customer 5 already has price list 80 for item 60, so the lookup leaves DESKA out.
            Assert.DoesNotContain("DESKA | Deska", h.Start("form 22301 new", "rel zakaznik 5", "lookup polozka"));
        }

        [Fact]
        public void PredkalkulaceForm_ReferenceCustomerDataLinePricesAndPriceDate()
        {
            // Contact person 90 belongs to customer 5, and organisation 91 is tied to it by
            // relation 22007 and flagged 22002. Price list 80 gets a third row whose new price
            // starts only in 2099.
            using var h = new Host(Data + @"insert into subjekty values (90,1440,1440,'KO1','Karel'),(91,50,12,'TISK','Tiskárna'); insert into kontaktni_osoby (cislo_subjektu, cislo_organizace) values (90,5);
insert into organizace (cislo_subjektu) values (91); insert into vztahysubjektu values (22007,5,91); insert into subjekt_hledspec values (91,22002);
insert into zakazkovy_cenik_polozka_22 (cislo_subjektu,cislo_radky,cena_merna,cena_kusova,datum_nove_ceny,nova_cena_merna,nova_cena_kusova) values (80,3,8,8,'2099-01-01',9,9);");
            // The answer "2" picks the second price-list row from the offered list, and the second
            // line sets no workplace of its own.
            string output = h.Start("form 22005 new", "rel zakaznik 5", "newrow", "rel EntriesTable 0 pracoviste 20", "rel EntriesTable 0 polozka 60", "2",
                "set EntriesTable 0 sirka 2", "set EntriesTable 0 delka 5", "newrow", "rel EntriesTable 1 polozka 61", "set datum_ceny 2020-01-01", "save");
            // The reference is a five-digit sequence number with the two-digit current year.
            Assert.Contains("reference_subjektu = 00001-" + DateTime.Today.ToString("yy"), output);
            // Currency CZK and the customer's 10 percent discount come from the customer; printer
            // 91 and contact 90 are found through the relations seeded above.
            Assert.Equal("CZK|91|90|10|46", h.Value("select kod_meny||'|'||tiskarna||'|'||predano||'|'||cast(sleva as int)||'|'||cast(cena_celk as int) from predkalkulace_hlavicka"));
            Assert.Contains("  3 | C1 | Ceník desky", output);
            Assert.Contains("CHYBA: Nelze zadat prošlé datum!", output);
            // Line for item 60: 2 × 5 = 10 m2 priced from row 2's new prices, 10 × 4 + 6 = 46.
            Assert.Equal("20|10|46", h.Value("select pracoviste||'|'||cast(mnozstvi as int)||'|'||cast(cena as int) from predkalkulace_polozka where polozka=60"));
            // The second line took workplace 20 from the first line.
            Assert.Equal("20", h.Value("select pracoviste from predkalkulace_polozka where polozka=61"));
        }

        [Fact]
        public void GenerujPredkalkulaci_OneLinePerInvoicedPosting_LinkedToTheOrder()
        {
            using var h = Released();
            // Item 61 is set not to be invoiced, so only the item 60 posting should become a line.
            h.Sql("insert into evidence (zakazka,pracoviste,polozka,mnozstvi,pocet,sirka,delka) values (30,20,60,10,1,2,5),(30,20,61,null,2,null,null); update polozky_hlavicka set fakturovat='N' where cislo_subjektu=61;");
            Assert.Contains("CHYBA: V konfiguraci není zadán pořadač předkalkulací!", h.Start("run 22017 generuj_predkalkulaci 30"));
            // The filtered row of the price list is removed so that item 60 is priced by the
            // unconditional row 2.
            h.Sql("insert into zakazky_config (cislo_poradace, poradac_predkalkulaci) values (22017, 22005); delete from zakazkovy_cenik_polozka_22 where podminka=2;");
            h.Start("run 22017 generuj_predkalkulaci 30");
            // One line is made, 10 m2 of item 60 at 10 × 4 + 6 = 46, which is also the header
            // total.
            Assert.Equal("1|60|10|46", h.Value("select count(*)||'|'||min(polozka)||'|'||cast(min(mnozstvi) as int)||'|'||cast(min(h.cena_celk) as int) from predkalkulace_polozka p join predkalkulace_hlavicka h on h.cislo_subjektu=p.cislo_subjektu"));
            // The new pre-calculation is named after the order, carries its customer, and is
            // linked back through zakazky.predkalkulace; that link makes a second run fail.
            Assert.Equal("Zakázka 1|5", h.Value("select s.nazev_subjektu||'|'||h.zakaznik from zakazky z join predkalkulace_hlavicka h on h.cislo_subjektu=z.predkalkulace join subjekty s on s.cislo_subjektu=h.cislo_subjektu"));
            Assert.Contains("CHYBA: Předkalkulace již existuje!", h.Start("run 22017 generuj_predkalkulaci 30"));
        }

        [Fact]
        public void KontrolaPredkalkulace_MarksCheckedWithinTolerance_OtherwiseOpensTheComparison()
        {
            using var h = Released();
            h.Sql("insert into evidence (zakazka,operace_postupu,polozka,mnozstvi,pocet,vyuc_fak,vyuc_mzdy,zamek_ceny) values (30,1,60,10,1,'N','N','N');");
            // Flat-rate item 62 has no posting yet, so the check refuses to run.
            Assert.Contains("Nebyly odvedeny všechny paušální operace!", h.Start("run 22017 kontrola_predkalkulace 30"));
            h.Sql("insert into evidence (zakazka,operace_postupu,polozka,pocet,vyuc_fak,vyuc_mzdy,zamek_ceny) values (30,1,62,1,'N','N','N');");
            h.Start("run 22017 kontrola_predkalkulace 30");
            // Without a pre-calculation every posting is marked C and the order's check flag is
            // set to A.
            Assert.Equal("C,C|A", h.Value("select group_concat(vyuc_fak)||'|'||(select kontrola_evidence from zakazky) from evidence"));

            // Pre-calculation 95 totals 30 against a 10 percent tolerance, while the order's
            // postings are priced well above that, so the check opens the comparison.
            h.Sql(@"update evidence set vyuc_fak='N'; update zakazky set kontrola_evidence=null, predkalkulace=95; insert into zakazky_config (cislo_poradace,tolerance_predkalkulace) values (22017,10);
insert into subjekty values (95,22005,22005,'P1','Předkalkulace'); insert into predkalkulace_hlavicka (cislo_subjektu,sleva,cena_celk) values (95,0,30);
insert into predkalkulace_polozka (cislo_subjektu,polozka,cena) values (95,60,30);");
            // Double-clicking the pre-calculation price opens the pre-calculation list; cancel
            // leaves the check unconfirmed.
            string output = h.Start("run 22017 kontrola_predkalkulace 30", "dblclick browse 0 cena_predkalkulace", "button cancel");
            Assert.Contains("barva [browse 0] cena_zakazka: Red", output);
            Assert.Contains("PŘEHLED: třída 22005\n  P1 | Předkalkulace | 95 |", output);
            Assert.Contains("VAROVÁNÍ: Kontrola nebyla potvrzena.", output);
            // An unconfirmed check leaves the postings in state K.
            Assert.Equal("K", h.Value("select min(vyuc_fak) from evidence"));
            // Confirming with ok and answering 'a' to the tolerance question accepts the
            // difference and marks everything checked.
            Assert.Contains("OTÁZKA: Cena zakázky není v toleranci ceny předkalkulace.", h.Start("run 22017 kontrola_predkalkulace 30", "button ok", "a"));
            Assert.Equal("C|A", h.Value("select min(vyuc_fak)||'|'||(select kontrola_evidence from zakazky) from evidence"));
        }

        [Fact]
        public void NastaveniNoveCeny_SetsAddsMultipliesOrClearsTheNewPrices()
        {
            using var h = new Host(Data + "insert into zakazkovy_cenik_polozka_22 (cislo_subjektu,cislo_radky,cena_merna,cena_kusova) values (80,3,10,20),(80,4,10,20);");
            // Row 2 already has a new-price date from Data, so setting a date on 2 and 3 together
            // is refused.
            Assert.Contains("CHYBA: Některá z položek má již vyplněno datum nové ceny!", h.Start("run 22301 NastaveniNoveCeny 2,3 datum_nove_ceny=2099-01-01 zpusob_nastaveni=N"));
            Assert.Contains("CHYBA: Vyberte způsob nastavení", h.Start("run 22301 NastaveniNoveCeny 3 datum_nove_ceny=2099-01-01"));
            Assert.Contains("CHYBA: Nekteré z položek nemají vyplněno datum nové ceny!", h.Start("run 22301 NastaveniNoveCeny 3"));
            // Method P adds to the current prices: 10 + 1 = 11 and 20 + 2 = 22.
            h.Start("run 22301 NastaveniNoveCeny 3 datum_nove_ceny=2099-01-01 zpusob_nastaveni=P nova_cena_merna=1 nova_cena_kusova=2");
            // Method V multiplies them: 10 × 2 = 20 and 20 × 3 = 60.
            h.Start("run 22301 NastaveniNoveCeny 4 datum_nove_ceny=2099-01-01 zpusob_nastaveni=V nova_cena_merna=2 nova_cena_kusova=3");
            Assert.Equal("11|22,20|60", h.Value("select group_concat(cast(nova_cena_merna as int)||'|'||cast(nova_cena_kusova as int)) from zakazkovy_cenik_polozka_22 where cislo_objektu in (3,4)"));
            // Without a date or method the function clears date and new prices on both selected
            // rows.
            h.Start("run 22301 NastaveniNoveCeny 2,3");
            Assert.Equal("2", h.Value("select count(*) from zakazkovy_cenik_polozka_22 where cislo_objektu in (2,3) and datum_nove_ceny is null and nova_cena_merna is null"));

            // a line of no price list: its group fails, and so does the function
            h.Sql("insert into zakazkovy_cenik_polozka_22 (cislo_subjektu,cislo_radky) values (null,5);");
            // The function is driven directly, not through Start, so the thrown NrsException can
            // be caught; Db.Close ends the session opened here.
            h.Open();
            var c = NrsCowley.GetCowley(22301, "NastaveniNoveCeny", 22230);
            c.Initialize(new Int32Array { 5 }, null);
            c.DialogAnswers["datum_nove_ceny"] = "2099-01-01";
            c.DialogAnswers["zpusob_nastaveni"] = "N";
            Assert.Throws<NrsException>(() => c.RunDialog());
            Db.Close();
        }

        [Fact]
        public void HromadneKopirovaniCen_CopiesToThePickedOrganisations_RefusingExistingAndOtherCurrency()
        {
            using var h = new Host(Data);
            // Answer 6 picks organisation 6 as target: price list 80 is copied with its item and
            // both rows.
            h.Start("run 22301 HromadneKopirovaniCen 80", "6");
            Assert.Equal("6|60|2", h.Value("select h.zakaznik||'|'||h.polozka||'|'||count(*) from zakazkovy_cenik_hlavicka_22 h join zakazkovy_cenik_polozka_22 p on p.cislo_subjektu=h.cislo_subjektu where h.zakaznik=6"));
            // A target that already has a price list for the item is refused, and the refusal
            // message gives the count of existing records.
            Assert.Contains("existuji 1 zaznam(y)", h.Start("run 22301 HromadneKopirovaniCen 80", "6"));
            h.Sql("insert into subjekty values (7,50,12,'GAMA','Gama'); insert into organizace (cislo_subjektu) values (7); insert into org_odberatel values (7,'EUR');");
            // GAMA uses EUR, so copying the CZK price list of ACME is refused.
            Assert.Contains("Organizace Ácme má odlišný kód měny než cílová organizace.", h.Start("run 22301 HromadneKopirovaniCen 80", "7"));
            // Only the original and the one copy for organisation 6 exist.
            Assert.Equal("2", h.Value("select count(*) from zakazkovy_cenik_hlavicka_22"));
        }
    }
}
