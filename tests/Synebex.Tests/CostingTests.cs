/*
 * Runs the costing functions through Host.Start against small SQLite data sets and checks the rows
 * and messages they leave. The shared Naklady set is the starting data for the cost-transfer test
 * and the extender test. Each test makes its own Host, so no data or output folder carries over
 * between them.
 */
using System;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Costing and accounting.</summary>
    public class CostingTests
    {
        [Fact]
        public void VypocetCenyProRozvrhovani_AverageIssuePriceInTheItemsUnit()
        {
            // Item 60 is linked only to card 80. One unit of card 80's unit 2 counts as 10 of the
            // item's unit 1. Item 61 starts with a price of 9 and has no card. Slip 90 has kind 7.
            // Its type-'1' line (100 at 100) is not part of the expected price.
            using var h = new Host(@"insert into subjekty values (60,22016,22016,'DESKA','Deska'),(61,22016,22016,'BEZ','Bez karet'),(80,343,343,'K1','Karta'),(81,343,343,'K2','Karta bez přepočtu'),(90,0,0,'V1','Výdejka');
insert into polozky_hlavicka (cislo_subjektu,merna_jednotka) values (60,1),(61,1); insert into karty values (80,2),(81,3); insert into prepocet_mj values (2,1,null,10);
insert into vztahysubjektu values (23145,80,60); insert into sk_hlavicka values (90,7,date('now','-10 days'));
insert into sk_polozka (cislo_subjektu,typ,stav,pocet,cena_evid_jedn,jednotka,zdroj) values (90,'2','1',3,50,2,80),(90,'2','1',10,2,1,80),(90,'1','1',100,100,1,80);
update polozky_hlavicka set cena_rozvrhovani=9 where cislo_subjektu=61;");
            h.Start("run 22016 VypocetCenyProRozvrhovani 60,61 obdobi=1 druh_sk_pohyb=7");
            // The expected 4.25 is the weighted average of the two type-'2' lines in the item's
            // unit: (3·50 + 10·2) / (3·10 + 10) = 170 / 40. The period and today's date are stored
            // with it.
            Assert.Equal("4.25|1|" + DateTime.Today.ToString("yyyy-MM-dd"), h.Value("select cena_rozvrhovani||'|'||obdobi||'|'||substr(datum_ceny,1,10) from polozky_hlavicka where cislo_subjektu=60"));
            // Item 61 has no card, so its earlier price of 9 must end up null, not kept.
            Assert.Equal("", h.Value("select ifnull(cena_rozvrhovani,'') from polozky_hlavicka where cislo_subjektu=61"));
            // No slip of kind 8 exists, so the run reports that nothing was found for the period.
            Assert.Contains("Pro zadané období 1 se nedohledala žádná výdejka.", h.Start("run 22016 VypocetCenyProRozvrhovani 60 obdobi=1 druh_sk_pohyb=8"));
            h.Sql("insert into vztahysubjektu values (23145,81,60)");
            // Card 81 uses unit 3, and no conversion from unit 3 to unit 1 exists, so linking it
            // makes the whole calculation fail.
            Assert.Contains("Pro danou položku a kartu K2 neexistuje žádný přepočet mezi jejich jednotkami.", h.Start("run 22016 VypocetCenyProRozvrhovani 60 obdobi=1 druh_sk_pohyb=7"));
            Assert.Contains("CHYBA: Období musí být větší než 0.", h.Start("run 22016 VypocetCenyProRozvrhovani 60 druh_sk_pohyb=7"));
        }

        /// <summary>
        /// Order 30 has stage 10, finished five days before this month, and stage 11, not finished;
        /// both start at cost centre 100. Accounting movement 500/1 of 1000 is linked to stage 10
        /// through relation 23165. Periods 1 and 2 cover last month and this month.
        /// </summary>
        const string Naklady = @"insert into subjekty values (10,22269,22269,'PRE','Předtisk'),(11,22269,22269,'TISK','Tisk'),(30,22017,22017,'Z001','Zakázka 1');
insert into zakazky (cislo_subjektu,stav_zakazky) values (30,'20'); insert into planovaci_skupina_22 (cislo_subjektu,poradi) values (10,10),(11,20);
insert into etapa_zakazky (zakazka,vyrobni_etapa,utvar,poradi,datum_ukonceni) values (30,10,100,10,date('now','start of month','-5 days')),(30,11,100,20,null);
insert into objekt_ucetnipohyb (cislo_subjektu,cislo_objektu,pripad,obchodni_pripad,pocetkc,utvar) values (500,1,date('now','start of month','-20 days'),30,1000,100);
insert into objektsubjekt values (23165,500,1,10);
insert into obdobi values (1,'ucetni',date('now','start of month','-1 month'),date('now','start of month','-1 day')),(2,'ucetni',date('now','start of month'),date('now','start of month','+1 month','-1 day'));";

        [Fact]
        public void PreuctovaniVyrobnichNakladu_MovesTheLinkOrPostsTheTransferBetweenCostCentres()
        {
            using var h = new Host(Naklady);
            h.Start("run 33 PreuctovaniVyrobnichNakladu - poradac=33 nakladovy_ucet=501 vynosovy_ucet=601");
            // Both stages share centre 100, so the link simply moves from stage 10 to stage 11.
            Assert.Equal("11", h.Value("select group_concat(cislo_subjektu) from objektsubjekt where cislo_vztahu=23165"));

            // Stage 11 is moved to centre 200 and the link is reset to stage 10, so the next run
            // has to post a transfer.
            h.Sql("update etapa_zakazky set utvar=200 where vyrobni_etapa=11; update objektsubjekt set cislo_subjektu=10 where cislo_vztahu=23165;");
            string output = h.Start("run 33 PreuctovaniVyrobnichNakladu - poradac=33 nakladovy_ucet=501 vynosovy_ucet=601");
            Assert.Contains("Doklad zaúčtován.", output);
            Assert.Equal("0", h.Value("select count(*) from objektsubjekt where cislo_vztahu=23165"));
            // The transfer credits revenue account 601 at the old centre 100 and debits cost
            // account 501 at the new centre 200, each for 1000.
            Assert.Equal("D:601:100:1000,M:501:200:1000", h.Value("select group_concat(strana||':'||ucet||':'||utvar||':'||cast(pocetkc as int)) from (select * from objekt_ucetnipohyb where cislo_subjektu<>500 order by cislo_objektu)"));
            // The document is dated on stage 10's finish date: the first day of this month minus
            // five days.
            Assert.Equal("Z|" + DateTime.Today.AddDays(1 - DateTime.Today.Day).AddDays(-5).ToString("yyyy-MM-dd"), h.Value("select stav||'|'||substr(datum_pripadu,1,10) from interni_doklad_hlavicka"));
            Assert.Equal("1", h.Value("select count(*) from objektsubjekt where cislo_vztahu=23164 and cislo_subjektu=11"));
            Assert.Contains("CHYBA: Musí být vybrán pořadač.", h.Start("run 33 PreuctovaniVyrobnichNakladu - nakladovy_ucet=501 vynosovy_ucet=601"));
        }

        [Fact]
        public void CardsFunctionExtender_AndPriceListExtender()
        {
            // Goods 347 carry cost centre 150, whose subject reference is U150.
            using var h = new Host(Naklady + "insert into subjekty values (347,347,347,'ZB','Zboží'),(150,0,0,'U150','Útvar 150'); insert into zbozi values (347,150);");
            h.Start("run 22017 KartyRRVystaveniID 30");
            Assert.Equal("30", h.Value("select obchodni_pripad from interni_doklad_polozka"));
            h.Start("run 22269 KartyRRVystaveniID 10");
            Assert.Equal("1", h.Value("select count(*) from objektsubjekt where cislo_vztahu=23164 and cislo_subjektu=10"));
            // Picking goods 347 on a new form of class 46 fills in the goods' cost centre, both
            // its number and its reference.
            string output = h.Start("form 46 new", "rel zbozi 347", "show");
            Assert.Contains("utvar_refer = U150", output);
            Assert.Contains("utvar = 150", output);
        }
    }
}
