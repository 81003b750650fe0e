/*
 * Tests the shipping, invoicing and document functions of orders by driving a Host seeded with the
 * shared SQL in Data. Each test builds its database through Released or Shipped. It then runs
 * functions by command strings through Start and checks both the messages in the output and the
 * table contents read through Value. Shipped builds on Released, so every invoicing test starts
 * from order 30 released with evidence rows, both orders in state 40, and a priced line for order
 * 31. Xlsx writes a minimal one-sheet workbook that the invoicing-state import reads.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Shipping, invoicing and documents.</summary>
    public class ShippingTests
    {
        /// <summary>Order 30 of ACME "ve výrobě", purchase order OBJ1, its flat rate posted, VAT 21 %, the orders' configuration.</summary>
        const string Data = PricingTests.Data + @"
insert into subjekty values (64,22016,22016,'MIN','Minimální cena'),(65,22016,22016,'DOPR','Dopravné'),(141,140,140,'21','Základní'),(31,22017,22017,'Z002','Zakázka 2');
insert into polozky_hlavicka (cislo_subjektu,fakturovat,cena_kusova,dph) values (64,'A',0,141),(65,'A',0,141); update polozky_hlavicka set dph=141, merna_hmotnost=500;
insert into kody_dph values (141,'21'); insert into sazby_dph values ('21','2020-01-01',21); insert into organizace_vlastni values (1); update organizace set zeme=1;
insert into zakazky (cislo_subjektu,cislo_poradace,stav_zakazky,zakaznik,fakturovat_na,c_objednavky) values (31,22017,'20',5,5,'OBJ2');
update zakazky set fakturovat_na=5, c_objednavky='OBJ1' where cislo_subjektu=30;
insert into zakazky_config (cislo_poradace,polozka_pro_min_cenu,polozka_pro_dopravne,poradac_faktur,poradac_faktur_v_mene,poradac_predfaktur,poradac_zaloh_faktur,archiv_zakazky,archiv_predkalkulace)
 values (22017,64,65,65,66,67,68,22097,22098);";

        /// <summary>
        /// Runs GenerujPostup and then UvolnitDoVyroby on order 30, in that order, before any
        /// evidence exists. The evidence rows book item 60 (quantity 10, expedice 'A') and item 62
        /// (quantity 1, expedice 'N'), both with vyuc_fak='N' so nothing counts as invoiced yet.
        /// </summary>
        static Host Released()
        {
            var h = new Host(Data);
            h.Start("run 22017 GenerujPostup 30");
            h.Start("run 22017 UvolnitDoVyroby 30");
            h.Sql("insert into evidence (zakazka,operace_postupu,polozka,mnozstvi,pocet,vyuc_fak,vyuc_mzdy,zamek_ceny,expedice) values (30,1,60,10,1,'N','N','N','A'),(30,1,62,1,1,'N','N','N','N');");
            return h;
        }

        /// <summary>Orders 30 and 31 shipped and ready to invoice.</summary>
        static Host Shipped()
        {
            var h = Released();
            // The zakazky update has no where clause, so it moves both orders 30 and 31 to state
            // 40 and invoicing state 1. Only item 60 gets the price 46. Order 31 gets its own line
            // priced 200 with vyuc_fak 'C'.
            h.Sql("update zakazky set stav_zakazky='40', stav_fakturace='1', kontrola_evidence='A'; update evidence set cena_var=46, cena_jednotkova=4 where polozka=60;" +
                  "insert into evidence (zakazka,operace_postupu,polozka,mnozstvi,pocet,cena_var,cena_jednotkova,vyuc_fak) values (31,null,61,null,2,200,0,'C');");
            return h;
        }

        [Fact]
        public void Expedice_MakesTheDeliveryNote_TopsUpAndChargesTransport_AndPrints()
        {
            using var h = Released();
            // Order 31 gets customer 6 so that a run over 30 and 31 mixes customers and is
            // refused. The customer's minimum order price of 100 makes order 30 get a top-up, and
            // the transport settings make transport billable for it.
            h.Sql("insert into subjekty values (66,22038,22038,'AUTO','Auto'); insert into dodani (cislo_subjektu,fakturovat_dopravu) values (66,'A');" +
                  "update zakazky set zpusob_dodani=66, fakturovat_dopravu='A'; update zakazky set zakaznik=6 where cislo_subjektu=31; update zakaznik set minimalni_cena_zakazky=100, mez_pro_fakturaci_dopravy=1000, avizovat_dopravu='A';");
            Assert.Contains("CHYBA: Vybrané zakázky patří k různým zákazníkům.", h.Start("run 22017 expedice 30,31"));
            // The transport price 150 is passed as a command parameter; the second Start argument
            // answers the print prompt.
            string output = h.Start("run 22017 expedice 30 cena_dopravy=150", "Tiskárna1");
            // The message implies order 30 stood at 46 before the top-up, since 100 − 54 = 46.
            Assert.Contains("VAROVÁNÍ: [Z001] Cena zakázky Z001 byla dorovnána na minimální cenu (100) položkou s hodnotou 54.", output);
            Assert.Contains("VAROVÁNÍ: Je třeba zákazníka informovat o způsobu a datu dopravy.", output);
            Assert.Contains("VYTIŠTĚNO:", output);
            // Item 64 is polozka_pro_min_cenu and item 65 is polozka_pro_dopravne in
            // zakazky_config, so the top-up of 54 and the transport of 150 land as separate
            // evidence rows.
            Assert.Equal("64:54,65:150", h.Value("select group_concat(polozka||':'||cast(cena_var as int)) from evidence where polozka in (64,65)"));
            // The delivery note is checked through its subject, whose name is the purchase order
            // OBJ1 set on order 30 in Data.
            Assert.Equal("40|1|5|A|OBJ1", h.Value("select z.stav_zakazky||'|'||z.expedoval||'|'||cast(z.hmotnost as int)||'|'||z.tisk_dodak||'|'||s.nazev_subjektu from zakazky z join subjekty s on s.cislo_subjektu=z.dodaci_list where z.cislo_subjektu=30"));
            Assert.Equal("1", h.Value("select count(*) from vztahysubjektu v join zakazky z on z.dodaci_list=v.cislo_vztaz_subjektu where v.cislo_vztahu=22394"));
            // A second run on an order already shipped is refused and lists its reference.
            Assert.Contains("Některé vybrané zakázky (Z001) již byly expedovány.", h.Start("run 22017 expedice 30"));

            // Removing the minimum-price item from the configuration while order 31 is below the
            // minimum makes the function end with an error. Order 31 is moved back to customer 5
            // so that the customer check passes first.
            h.Sql("update zakazky_config set polozka_pro_min_cenu=null; update zakazky set zakaznik=5 where cislo_subjektu=31;");
            output = h.Start("run 22017 expedice 31", "Tiskárna1");
            Assert.Contains("položka pro minimální cenu", output);
            Assert.DoesNotContain("třídy 22397 neexistuje", output);   // the function ends with its error: nothing is archived
            Assert.Equal("0", h.Value("select count(*) from vztahysubjektu where cislo_subjektu=cislo_vztaz_subjektu"));
        }

        [Fact]
        public void Vyfakturovani_OneInvoicePerPurchaseOrder_WithVatDiscountAndStates()
        {
            using var h = Shipped();
            // With dobropisovat_slevy='N' the 10 % discount on order 30 is expected to appear as a
            // line on the invoice itself.
            h.Sql("update zakazky set sleva=10 where cislo_subjektu=30; update zakaznik set dobropisovat_slevy='N';");
            string output = h.Start("run 22017 vyfakturovani 30,31");
            Assert.Contains("INFO: [Z001] Zakázka archivována.", output);
            // Two invoices are made because the orders carry different purchase orders (OBJ1,
            // OBJ2). For order 30 the base is 46 − 4.60 = 41.40. VAT of 21 % applies only to the
            // 46 line, giving 55.66, and the untaxed discount brings the total to 55.66 − 4.60 =
            // 51.06. For order 31 the total is 200 × 1.21 = 242.00.
            Assert.Equal("65:5:30:41.40:51.06,65:5:31:200.00:242.00", h.Value("select group_concat(cislo_poradace||':'||organizace||':'||obchodni_pripad||':'||printf('%.2f',castka_zaklad)||':'||printf('%.2f',castka_celkem)) from (select * from faktura_vydana_hlavicka order by cislo_subjektu)"));
            // The discount line is 10 % of 46 = −4.60 and carries no VAT rate, which the ifnull
            // turns into 0.
            Assert.Equal("Deska:46.00:21,Paušál:0.00:21,Sleva za stabilnost odběru: 10.00%:-4.60:0", h.Value("select group_concat(nazev||':'||printf('%.2f',cena_zaklad)||':'||cast(ifnull(sazba_dph,0) as int)) from (select p.* from faktura_vydana_polozka p join faktura_vydana_hlavicka f on f.cislo_subjektu=p.cislo_subjektu where f.obchodni_pripad=30 order by cislo_objektu)"));
            // Both orders end in state 60 with invoicing state 2 and are moved to folder 22097,
            // the archiv_zakazky folder of the configuration.
            Assert.Equal("60|2|22097,60|2|22097", h.Value("select group_concat(stav_zakazky||'|'||stav_fakturace||'|'||cislo_poradace) from zakazky"));
            Assert.Equal("A", h.Value("select min(vyuc_fak) from evidence where zakazka=30 and polozka=60"));
            // Each of the three invoice lines of order 30 is tied back to the order through
            // relation 22320.
            Assert.Equal("3", h.Value("select count(*) from objektsubjekt where cislo_vztahu=22320 and cislo_subjektu=30"));
        }

        [Fact]
        public void VyfakturovaniMulti_OneInvoiceForAll_ProformaAndForeignFolders_AndItsErrors()
        {
            using var h = Shipped();
            // The multi pro-forma run makes one header in folder 67, the poradac_predfaktur
            // folder. The expected count of 2 means its lines refer to both orders.
            h.Start("run 22017 predvyfakturovani_multi 30,31");
            Assert.Equal("67|2", h.Value("select f.cislo_poradace||'|'||(select count(distinct obchodni_pripad) from faktura_vydana_polozka) from faktura_vydana_hlavicka f"));

            using var h2 = Shipped();
            // Customer 5 becomes foreign with EUR, which would route the invoice to folder 66
            // (poradac_faktur_v_mene). Order 31 is set to invoicing state 0 so that the run fails.
            h2.Sql("update organizace set zeme=2 where cislo_subjektu=5; insert into org_odberatel values (5,'EUR'); update zakazky set stav_fakturace='0' where cislo_subjektu=31");
            string output = h2.Start("run 22017 vyfakturovani_multi 30,31");
            Assert.Contains("CHYBA: [Z002] Zakázka není v povoleném Stavu fakturace.", output);
            // Because order 31 fails the state check, no foreign-currency invoice is made for the
            // batch.
            Assert.Equal("0", h2.Value("select count(*) from faktura_vydana_hlavicka where cislo_poradace=66 and switch_mena='A' and kod_meny='EUR'"));

            h2.Sql("update zakazky set stav_fakturace='1'; update evidence set cena_var=0 where zakazka=31");
            // Zeroing the evidence price of order 31 makes the invoiced total 0, which is
            // rejected.
            Assert.Contains("CHYBA: [Z002] Fakturovaná cena zakázky je nulová!", h2.Start("run 22017 vyfakturovani 31"));
            h2.Sql("update zakazky set stav_zakazky='20' where cislo_subjektu=31");
            // Returning the order to state 20 trips the state check, which allows only 40, 50 and
            // 60.
            Assert.Contains("funkce je povolena jen ve stavu 40, 50, 60", h2.Start("run 22017 vyfakturovani 31"));
        }

        [Fact]
        public void ArchivacePdf_AndArchivace_StoreDocumentsAndMoveOrders()
        {
            using var h = Shipped();
            h.Start("run 22017 vyfakturovani 31");
            int faktura = int.Parse(h.Value("select cislo_subjektu from faktura_vydana_hlavicka"));
            // Without an implicit parameter set for function 22473, the PDF archiving stops with
            // this error.
            Assert.Contains("CHYBA: Pro funkci 22473 není nastavena sada implicitních parametrů.", h.Start("run 65 ArchivacePDF " + faktura));
            // The implicit parameter row ties the set 'sablona=7' to function 22473 on folder 65.
            h.Sql("insert into noris_functions_params (parametry) values ('sablona=7'); insert into noris_implicit_functions_params values (1,'K',2,22473,65,'T',0);");
            h.Start("run 65 ArchivacePDF " + faktura);
            // The archived document is found through relation 22394 from the invoice; its content
            // names report 7, the template just configured.
            Assert.Contains("sestava 7", h.Value("select cast(e.obsah as text) from externi_soubor e join vztahysubjektu v on v.cislo_subjektu=e.cislo_subjektu and v.cislo_vztahu=22394 where v.cislo_vztaz_subjektu=" + faktura));

            // A precalculation 95 is linked to order 30 so that archiving moves it together with
            // the order.
            h.Sql("insert into subjekty values (95,22005,22005,'P1','Předkalkulace'); insert into predkalkulace_hlavicka (cislo_subjektu) values (95); update zakazky set predkalkulace=95, dtp='A' where cislo_subjektu=30;");
            h.Start("run 22017 Archivace 30");
            Assert.Equal("A", h.Value("select webflex_ukoncen from zakazky where cislo_subjektu=30"));
            // The order goes to archiv_zakazky (22097) and its precalculation to
            // archiv_predkalkulace (22098).
            Assert.Equal("22097|22098", h.Value("select (select cislo_poradace from subjekty where cislo_subjektu=30)||'|'||(select cislo_poradace from subjekty where cislo_subjektu=95)"));
        }

        [Fact]
        public void SendPdfs_MailsTheNewestDocumentsAndTheInsertToTheContacts()
        {
            using var h = Shipped();
            // Delivery note 85 has two documents, 86 and 87, through relation 22394. Contact 90
            // belongs to customer 5 through relation 23364, and priloha_dodacich_listu gives the
            // customer an insert to attach.
            h.Sql(@"insert into subjekty values (90,1440,1440,'KO','Karel'),(85,22363,22397,null,'OBJ1'); insert into dodaci_list values (85);
insert into kontaktni_osoby values (90,5,'karel@acme.example'); insert into vztahysubjektu values (23364,5,90),(22394,86,85),(22394,87,85);
insert into externi_soubor values (86,'DL-stary.pdf',X'01'),(87,'DL~x1.pdf',X'02'); update zakazky set dodaci_list=85 where cislo_subjektu=30;
update zakaznik set priloha_dodacich_listu=9; update zamestnanci set exchange_address='novak@synebex.example';");
            string output = h.Start("run 22017 SendPDFs 30");
            // The output line starting "E-MAIL: " gives the path of the written mail; Substring(8)
            // drops that prefix before the file is read.
            string mail = File.ReadAllText(output.Split('\n').First(l => l.StartsWith("E-MAIL: ")).Substring(8).Trim());
            Assert.Contains("Komu: karel@acme.example", mail);
            Assert.Contains("Skrytá kopie: dl@company.example", mail);
            Assert.Contains("Předmět: Dodací listy", mail);
            // Of the two documents only one is expected, attached under the name DL.pdf.
            Assert.Contains("Příloha: DL.pdf", mail);
            Assert.Contains("Příloha: Priloha_Z001", mail);
            // Order 31 has no delivery note yet, so the function reports it instead of mailing.
            Assert.Contains("Zakázka nemá navázán dodací list.", h.Start("run 22017 SendPDFs 31"));
            // "-" selects no record, which the function rejects.
            Assert.Contains("CHYBA: Nebyl vybrán žádný záznam.", h.Start("run 22017 SendPDFs -"));

            // two delivery notes whose documents have one name: both are attached
            h.Sql("insert into subjekty values (88,22363,22397,null,'OBJ2'); insert into dodaci_list values (88); insert into vztahysubjektu values (22394,89,88);" +
                  "insert into externi_soubor values (89,'DL~x2.pdf',X'03'); update zakazky set dodaci_list=88 where cislo_subjektu=31;");
            // Both orders now have notes whose documents both map to DL.pdf, so one attachment
            // must keep a distinct name.
            output = h.Start("run 22017 SendPDFs 30,31");
            mail = File.ReadAllText(output.Split('\n').First(l => l.StartsWith("E-MAIL: ")).Substring(8).Trim());
            // Exactly one attachment may be named DL.pdf; the other keeps a name built from its
            // own file name.
            Assert.Single(mail.Split('\n'), l => l.StartsWith("Příloha: DL.pdf"));
            Assert.Contains("Příloha: DL~x2~", mail);
        }

        [Fact]
        public void ExportImportApproval_WritesTheInvoiceTable_AndReadsTheOrganisations()
        {
            using var h = Shipped();
            h.Start("run 22017 vyfakturovani 31");
            int faktura = int.Parse(h.Value("select cislo_subjektu from faktura_vydana_hlavicka"));
            // The invoice subject is renamed so that the export file name is predictable: FV plus
            // the name.
            h.Sql("update subjekty set nazev_subjektu='2026001' where cislo_subjektu=" + faktura);
            // The second Start argument answers the prompt for the target directory.
            h.Start("run 65 ExportProSchvaleni " + faktura, h.Dir);
            Assert.Contains("Mont\u00e1\u009e", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(h.Dir, "FV2026001.xls"))));   // "Montáž" in windows-1250
            // an invoice whose first line is of no order: that line has its own summary row too
            h.Sql("insert into subjekty values (77,65,65,'F77','2026077'); insert into faktura_vydana_hlavicka (cislo_subjektu,cislo_poradace,organizace) values (77,65,5);" +
                  "insert into faktura_vydana_polozka (cislo_subjektu,nazev,cena_zaklad,pocet) values (77,'Ruční',10,1),(77,'Desky',100,1);" +
                  "insert into objektsubjekt values (22320,77,(select max(cislo_objektu) from faktura_vydana_polozka),30);");
            h.Start("run 65 ExportProSchvaleni 77", h.Dir);
            // Splitting on the marker cell gives 3 pieces, which means two summary rows with an H
            // cell: one for order 30 and one for the first line that belongs to no order.
            Assert.Equal(3, File.ReadAllText(Path.Combine(h.Dir, "FV2026077.xls"), System.Text.Encoding.Latin1).Split("<td>H</td>").Length);

            string file = Path.Combine(h.Dir, "schvaleno.txt");
            // The file is written in code page 1250. The second organisation row has number 0,
            // which the import reports as its second organisation missing.
            File.WriteAllText(file, "O\t6\tx\tx\tBeta\nR\t1\nO\t0\tx\tx\tNeznámá\n", System.Text.Encoding.GetEncoding(1250));
            Assert.Contains("CHYBA: 2. Organizace musí být zadána.", h.Start("run 65 ImportPoSchvaleni " + faktura, file));
            // With a single valid organisation row, the dialog alone is run below to see how it
            // fills its parameters.
            File.WriteAllText(file, "O\t6\tx\tx\tBeta\n");
            h.Open();
            // The dialog reads its answers from Client.Input, here the path of the file just
            // written.
            Noris.Clients.Client.Input = new StringReader(file);
            var c = NrsCowley.GetCowley(65, "ImportPoSchvaleni", 65);
            c.Initialize(faktura, null);
            c.RunDialog();
            // Organisation 6 is filled in the parameters together with the name Beta in both name
            // fields.
            Assert.Equal("6|Beta|Beta", c.Params.GetItemString(0, "organizace1", "") + "|" + c.Params.GetItemString(0, "organizace1_nazev", "") + "|" + c.Params.GetItemString(0, "l_organizace1", ""));
            // Closes the connection opened by h.Open for the direct dialog run.
            Db.Close();
        }

        [Fact]
        public void ImportStavuFakturace_SetsOrdersToCheckedToInvoice_AndReportsOthers()
        {
            using var h = Shipped();
            // Order 30 is in invoicing state 3 and order 31 in state 2; the import matches orders
            // by c_tisku.
            h.Sql("update zakazky set c_tisku='T30', stav_fakturace='3' where cislo_subjektu=30; update zakazky set c_tisku='T31', stav_fakturace='2' where cislo_subjektu=31;");
            string file = Path.Combine(h.Dir, "stavy.xlsx");
            // The header row comes first; T99 matches no order.
            Xlsx(file, new[] { "Jobno.", "Cena" }, new[] { "T30", "1" }, new[] { "T31", "2" }, new[] { "T99", "3" });
            string output = h.Start("run 22017 ImportStavuFakturace - folder=22017", file);
            Assert.Contains("Zakázce číslo 30 byl Stav fakturace nastaven na hodnotu 'K fakturaci'.", output);
            Assert.Contains("Zakázka číslo 31 nemá Stav fakturace 'Ke kontrole'.", output);
            Assert.Contains("s číslem tisku 'T99'. Dohledáno 0", output);
            // Only order 30 moves from 3 to 1; order 31 keeps 2 and is only reported.
            Assert.Equal("1,2", h.Value("select group_concat(stav_fakturace) from zakazky"));
        }

        [Fact]
        public void IdVyrovnaniSalda_WritesOffTheRestAndMakesTheInternalDocument()
        {
            using var h = Shipped();
            h.Start("run 22017 vyfakturovani 31");
            int faktura = int.Parse(h.Value("select cislo_subjektu from faktura_vydana_hlavicka"));
            // Balance record 150 with 12.5 left is linked to the invoice through relation 1769,
            // and the invoice's zbyva_uhradit is set to the same 12.5.
            h.Sql("insert into subjekty values (150,1700,1700,'S1','Saldo'),(151,100,0,'568200','Účet'); insert into saldo values (150,5,12.5,0,'PZ1','CZK',600);" +
                  "insert into vztahysubjektu values (1769,150," + faktura + "); update faktura_vydana_hlavicka set zbyva_uhradit=12.5;");
            // An empty answer for the target folder is rejected.
            Assert.Contains("CHYBA: Cílový pořadač musí být zadán.", h.Start("run 1700 IDVyrovnaniSalda 150", ""));
            h.Start("run 1700 IDVyrovnaniSalda 150", "34");
            // The internal document in folder 34 has two lines of 12.5: one on the M side against
            // account subject 151 and one on the D side against account 600.
            Assert.Equal("34|M:151:12.5,D:600:12.5", h.Value("select s.cislo_poradace||'|'||group_concat(p.strana||':'||p.cislo_ucet||':'||p.castka) from interni_doklad_polozka p join subjekty s on s.cislo_subjektu=p.cislo_subjektu"));
            // The write-off clears the remaining amount to 0 and records −12.5 as a discount of
            // type Z.
            Assert.Equal("0|-12.5|Z", h.Value("select cast(zbyva_uhradit as int)||'|'||castka_skonto||'|'||typ_skonta from faktura_vydana_hlavicka"));
        }

        [Fact]
        public void InvoiceExtenders_AndTheDeliveryNoteTab()
        {
            using var h = Shipped();
            h.Start("run 22017 vyfakturovani 31");
            int faktura = int.Parse(h.Value("select cislo_subjektu from faktura_vydana_hlavicka"));
            // Organisation 5 gets related subjects 160 and 161 through relations 124 and 5896.
            // Delivery note 85 is linked to order 31 through relation 23672.
            h.Sql(@"insert into subjekty values (160,50,12,'MATKA','Matka'),(161,0,0,'DUFLEX','Provoz DUFLEX'),(85,22363,22397,'DL1','OBJ2');
insert into dodaci_list values (85); insert into vztahysubjektu values (124,5,160),(5896,5,161),(23672,31,85); insert into uda_organizace values (5,'A');
update faktura_vydana_hlavicka set datum_duzp='2026-12-10';");
            // Opens the invoice form, sets the dodaci_podminky relation to 5, and saves, which
            // runs the form's extenders.
            h.Start("form 65 " + faktura, "rel dodaci_podminky 5", "save");
            // After the save, relation 1346 points at subject 160, the one related to organisation
            // 5 through relation 124.
            Assert.Equal("160", h.Value("select cislo_subjektu from vztahysubjektu where cislo_vztahu=1346"));
            Assert.Equal("2027-01-31", h.Value("select substr(datum_splatnosti,1,10) from faktura_vydana_hlavicka"));
            h.Start("run 65 prepocet_dokladu " + faktura);
            // Recalculating the document sets cislo_penal_fce to subject 161, the one linked to
            // organisation 5 through relation 5896.
            Assert.Equal("161", h.Value("select cislo_penal_fce from faktura_vydana_hlavicka"));
            // The delivery note form shows its tab for relation 23672 with order Z002.
            Assert.Contains("záložka vztahu 23672: Z002", h.Start("form 22397 85"));
        }

        /// <summary>A workbook of one sheet with the rows (text cells).</summary>
        static void Xlsx(string path, params string[][] rows)
        {
            // Cells are written as inline strings, so no shared-strings part is needed. The column
            // letter is 'A' plus the cell index, so each row fits in columns A to Z, and row
            // numbers start at 1.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            // Each entry's writer is disposed before the next entry is created, so only one entry
            // is open in the archive at a time.
            void Entry(string name, string xml) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(xml); }
            Entry("[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
            Entry("_rels/.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Entry("xl/workbook.xml", "<?xml version=\"1.0\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"List1\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>");
            Entry("xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            Entry("xl/worksheets/sheet1.xml", "<?xml version=\"1.0\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>"
                + string.Concat(rows.Select((r, i) => "<row r=\"" + (i + 1) + "\">" + string.Concat(r.Select((c, j) => "<c r=\"" + (char)('A' + j) + (i + 1) + "\" t=\"inlineStr\"><is><t>" + c + "</t></is></c>")) + "</row>"))
                + "</sheetData></worksheet>");
        }
    }
}
