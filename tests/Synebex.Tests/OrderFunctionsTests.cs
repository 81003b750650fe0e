/*
 * Seeds an in-memory database through Host, runs order functions by command line and checks both
 * their printed output and the rows they leave behind. The Zakazky seed puts orders 30 and 31 in
 * state 20 so each test starts from the same two orders.
 */
using System;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>The order's documents, premiums, discount credit notes and the print counter.</summary>
    public class OrderFunctionsTests
    {
        const string Zakazky = "insert into subjekty values (30,22017,22017,'Z001','Zakázka 1'),(31,22017,22017,'Z002','Zakázka 2'); insert into zakazky (cislo_subjektu,stav_zakazky) values (30,'20'),(31,'20');";

        [Fact]
        public void Download_ReturnsTheNewestStoredPdfOfTheDeliveryNoteOrInvoice()
        {
            // File records 50 and 52 both hang by relation 22394 on record 60, the delivery note
            // of order 30, while 51 hangs on 61, which objektsubjekt links to order 30; order 31
            // has neither.
            using var h = new Host(Zakazky + @"insert into externi_soubor (cislo_subjektu, nazev_souboru, obsah) values (50,'dl-stary.pdf',X'01'),(52,'dl.pdf',X'25504446'),(51,'fa.pdf',X'02');
insert into vztahysubjektu values (22394,50,60),(22394,52,60),(22394,51,61); update zakazky set dodaci_list=60 where cislo_subjektu=30; insert into objektsubjekt values (22320,61,7,30);");
            // Of the two files under the delivery note, the one with the higher record number, 52,
            // is returned, so the output is its four bytes in Base64 and not the single byte of
            // 50.
            Assert.Contains("Výstup: " + Convert.ToBase64String(new byte[] { 0x25, 0x50, 0x44, 0x46 }), h.Start("run 22017 DownloadDodacihoListu 30"));
            Assert.Contains("Výstup: " + Convert.ToBase64String(new byte[] { 2 }), h.Start("run 22017 DownloadFaktury 30"));
            // Order 31 has no delivery note and no linked invoice, so both downloads end in an
            // error line, not an empty output.
            Assert.Contains("CHYBA: K zakázce se nedohledalo PDF dodacího listu.", h.Start("run 22017 DownloadDodacihoListu 31"));
            Assert.Contains("CHYBA: K zakázce se nedohledalo PDF vydané faktury.", h.Start("run 22017 DownloadFaktury 31"));
        }

        [Fact]
        public void Premie_OnePayrollRecordPerEmployeeForThePeriodsMonth()
        {
            using var h = new Host(@"insert into subjekty values (2,39,39,'KOS','Petr Kos');
insert into provize_synebex (duflex,zamestnanec,kalendar,castka,snizeny_podil,datum_uhrady) values
 ('N',1,3,1000,50,'2026-11-05'),('N',1,3,200,100,'2026-11-20'),('N',1,3,999,100,'2026-10-20'),('N',2,4,0,100,'2026-11-20'),('A',1,3,400,100,'2026-11-20');");
            // Without a zakazky_config row there is no payroll component to post to, so the
            // function stops before writing anything.
            Assert.Contains("CHYBA: Není zadána mzdová složka v konfiguraci zakázek!", h.Start("--period 2026-11 run 483 dealer_premie -"));
            h.Sql("insert into zakazky_config (cislo_poradace,dms_mnozstvi,dms_duflex) values (22017,7,8)");
            h.Start("--period 2026-11 run 483 dealer_premie -");
            h.Start("--period 2026-11 run 483 duflex_premie -");
            // Worked example for employee 1 on calendar 3 in November: 1000 at a reduced share of
            // 50 gives 500, plus 200 at 100 gives 700 under component 7. The October 999 falls
            // outside the period, employee 2's zero amount yields no record, and the 'A' row of
            // 400 goes to component 8.
            Assert.Equal("1:3:7:700,1:3:8:400", h.Value("select group_concat(zamestnanec||':'||kalendar||':'||cms||':'||cast(koruny as int)) from mzdove_slozky"));
        }

        [Fact]
        public void DobropisSlevy_OneCreditNotePerCustomerForTheMonthsInvoices()
        {
            // Customer 5 has 'A' in dobropisovat_slevy and 14 days of payment terms, and every
            // order gets a 5 percent discount; invoice 70 is from November and invoice 72 from
            // October.
            using var h = new Host(Zakazky + @"insert into subjekty values (5,50,12,'ACME','Ácme'),(70,65,65,'F1','Faktura 1'),(72,65,65,'F2','Faktura 2');
insert into organizace (cislo_subjektu, faktor_splatno_zav) values (5,14); insert into zakaznik (organizace,dobropisovat_slevy) values (5,'A'); update zakazky set sleva=5;
insert into faktura_vydana_hlavicka (cislo_subjektu,cislo_poradace,organizace,datum_porizeni) values (70,65,5,'2026-11-10'),(72,65,5,'2026-10-10');
insert into faktura_vydana_polozka (cislo_subjektu,nazev,cena_zaklad) values (70,'Desky',1000),(70,'Montáž',200),(72,'Desky',500);
insert into objektsubjekt values (22320,70,1,30),(22320,70,2,30),(22320,72,3,31);");
            // With organizace=0 all customers are taken, and the new credit note gets record
            // number 73, the one after the highest seeded subject.
            string output = h.Start("run 65 dobropis_slevy - mesic=11 rok=2026 poradac=70 organizace=0");   // 0: every organisation
            Assert.Contains("Zapsán záznam 73 třídy 70", output);
            // Only November's invoice 70 counts: its items 1000 + 200 = 1200 at 5 percent give
            // -60, and the due date is today plus the customer's 14 days.
            Assert.Equal("70|5|-60|" + DateTime.Today.AddDays(14).ToString("yyyy-MM-dd"),
                h.Value("select cislo_poradace||'|'||organizace||'|'||cast(castka_celkem as int)||'|'||substr(datum_splatnosti,1,10) from faktura_vydana_hlavicka where cislo_subjektu=73"));
            // One line carries the whole invoice base of -1200 as unit price and the discount of
            // -60 as base, tied to order 30 through the invoice's objektsubjekt links.
            Assert.Equal("30|-1200|-60", h.Value("select obchodni_pripad||'|'||cast(cena_jedn as int)||'|'||cast(cena_zaklad as int) from faktura_vydana_polozka where cislo_subjektu=73"));
            Assert.Equal("1", h.Value("select count(*) from vztahysubjektu where cislo_vztahu=1170 and cislo_subjektu=73 and cislo_vztaz_subjektu=70"));
            // Invoice 70 is now tied to credit note 73 by relation 1170, so a second run for the
            // same month finds nothing left to credit.
            Assert.Contains("CHYBA: Žádné faktury k dobropisování slev", h.Start("run 65 dobropis_slevy - mesic=11 rok=2026 poradac=70"));
            Assert.Contains("CHYBA: Pořadač dobropisů musí být zadán", h.Start("run 65 dobropis_slevy - mesic=10 rok=2026"));
        }

        [Fact]
        public void Print_RaisesThePrintCounterOfTheCurrentOperations()
        {
            // aktualni_operace becomes cislo_subjektu - 29, so order 30 points at operation 1 and
            // order 31 at operation 2.
            using var h = new Host(Zakazky + "insert into operace_postupu (zakazka, tisk) values (30,0),(31,2); update zakazky set aktualni_operace=cislo_subjektu-29;");
            h.Start("print 22017 30,31");
            // Each order's current operation goes up by one, 0 to 1 and 2 to 3.
            Assert.Equal("1,3", h.Value("select group_concat(tisk) from operace_postupu"));
        }
    }
}
