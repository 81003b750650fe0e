/*
 * Exercises the product and prepress record classes end to end through a Host built from seed SQL.
 * Each test runs scripted form or function commands with Start, then checks the printed output and
 * reads the tables back with Value. The shared Data seed holds customer 10 linked to printer 11,
 * machine 20 with four colours owned by printer 11, the active machine parameters row 5, colours
 * Cyan and Magenta, one default angle (75) and order 60, whose product is record 61. NovyProdukt
 * is the minimal command script that saves a valid two-colour product, and several tests build on
 * the state it leaves behind.
 */
using System;
using System.IO;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Products and prepress: product forms, separations, artwork, successors, trimming, RIP XML.</summary>
    public class ProductTests
    {
        const string Data = @"
insert into subjekty values (10,50,12,'ZAK','Zákazník'),(11,50,12,'TISK','Tiskárna'),(20,22034,22034,'S1','Stroj 1'),(40,22279,22279,'C','Cyan'),(41,22279,22279,'M','Magenta');
insert into organizace (cislo_subjektu) values (10),(11);
insert into pstroje (cislo_subjektu, pocet_barev, tiskarna) values (20, 4, 11);
insert into barva_22 (cislo_subjektu) values (40),(41);
insert into vztahysubjektu values (22007, 10, 11), (22826, 2, 40);
insert into uhel_separace_22 (uhel, vychozi_uhel) values (15,'N'),(75,'A');
insert into parametry_stroje_22 (cislo_nonsubjektu, stroj, stav, orez, orez_vlevo, orez_vpravo, orez_nahore, orez_dole, lineatura, rozliseni) values (5, 20, 'A', 'BOX', 1, 2, 3, 4.5, 48, 2540);
insert into subjekty values (60,22017,22017,'Z60','Zakázka 60'); insert into zakazky (cislo_subjektu,cislo_poradace,reference_subjektu,stav_zakazky,vyrobek,dtp) values (60,22017,'Z60','10',61,'A');";

        /// <summary>
        /// Saves a two-colour product: Cyan takes no explicit angle, so it relies on the default
        /// angle 75, while Magenta sets 15 explicitly.
        /// </summary>
        static readonly string[] NovyProdukt = { "rel zakaznik 10", "set pocet_barev 2", "rel sep_barva_1 40", "rel sep_barva_2 41", "set uhel_separace_2 15", "save" };

        [Fact]
        public void Product_CustomerFillsPrinterMachineAndParameters_SaveWritesSeparationsReferenceAndRipXml()
        {
            // The using disposes the host at the end of the test, so every test starts from its
            // own seed.
            using var h = new Host(Data);
            // Points the RIP XML directory of folder 22017 at the host directory, so saving the
            // product writes an XML file named after order Z60, whose vyrobek is 61.
            h.Sql("insert into zakazky_config (cislo_poradace, adresar_pro_xml_rip) values (22017, '" + h.Dir + "');");
            string output = h.Start("form 22019 new folder=22006", NovyProdukt);
            Assert.Contains("material = košilka", output);
            Assert.Contains("Uloženo: záznam 61 třídy 22019.", output);
            // Printer 11 comes from customer 10 through relation 22007, machine 20 from the
            // printer, and parameters 5 from the active row for that machine; the four trim
            // margins are joined with semicolons. Replace strips the ".0" that reals print with,
            // so "2540.0" becomes "2540", while "4.5" is left as it is.
            Assert.Equal("11|20|5|2540|1;2;3;4.5", h.Value("select tiskarna||'|'||stroj||'|'||parametry_stroje||'|'||rozliseni||'|'||parametry_orezu_1 from produkt_hlavicka").Replace(".0", ""));
            // The first product's reference is a five-digit counter followed by the two-digit
            // year, so it starts with 00001.
            Assert.Equal("00001" + DateTime.Today.ToString("yy"), h.Value("select reference_subjektu from subjekty where cislo_subjektu = 61"));
            // Cyan shows 75 because it took the default angle; the lineature 48 and the BOX trim
            // come from parameters row 5.
            Assert.Equal("Cyan:75:48:BOX,Magenta:15:48:BOX", h.Value("select group_concat(nazev_barvy||':'||uhel_separace||':'||lineatura||':'||orez) from (select s.* from separace_22 s join produkt_hlavicka p on s.cislo_nonsubjektu in (p.separace_1, p.separace_2) order by 1)").Replace(".0", ""));
            string xml = File.ReadAllText(Path.Combine(h.Dir, "Z60.xml"));
            Assert.Contains("<barva>Magenta</barva>", xml);
            Assert.Contains("<produkt reference=\"00001" + DateTime.Today.ToString("yy") + "\"", xml);
            Assert.Contains("finalni_verze=\"N\"", xml);

            // Deleting the file and running the export on its own shows that the function
            // regenerates the XML without a product save.
            File.Delete(Path.Combine(h.Dir, "Z60.xml"));
            h.Start("run 22017 ExportRipXml 60");
            Assert.True(File.Exists(Path.Combine(h.Dir, "Z60.xml")));
            // Appending "-neni" points the config at a directory that does not exist, so the
            // export must report the error instead of writing.
            h.Sql("update zakazky_config set adresar_pro_xml_rip = '" + h.Dir + "-neni'");
            Assert.Contains("CHYBA: Adresář pro XML RIP vyplněný v konfiguraci zakázek je nedostupný.", h.Start("run 22017 ExportRipXml 60"));
        }

        [Fact]
        public void Product_TemplatesWorkplaceLinesAndPrinterLookup_ColourLimits_ReorderAndDuplicate()
        {
            using var h = new Host(Data + @"
insert into subjekty values (50,22849,22849,'T1','Šablona'),(51,22852,22852,'P1','Proof'),(52,23011,23011,'F1','PDF'),(53,22015,22015,'REPRO','Repro'),(54,78,78,'TX','Text'),(55,22269,22269,'E1','Etapa');
insert into template_22 (cislo_subjektu) values (50); insert into proof_table_22 (cislo_subjektu) values (51); insert into tabulka_pdf_22 (cislo_subjektu) values (52);
insert into vztahysubjektu values (22850,50,10),(22851,50,11),(22853,51,10),(23013,52,10),(22051,53,54),(22964,5,54);
insert into pomocny_text (cislo_subjektu, poznamka) values (54,'Poznámka'); insert into pracoviste (cislo_subjektu, skupina, poradi) values (53,55,1);
insert into planovaci_skupina_22 (cislo_subjektu, poradi) values (55,1); insert into subjekt_hledspec values (11, 22002);");
            // The colour count is set to 5, then 11, and then back to 2 before the colours are
            // chosen.
            string output = h.Start("form 22019 new folder=22006", "rel zakaznik 10", "lookup tiskarna", "set pocet_barev 5", "set pocet_barev 11", "show", "set pocet_barev 2",
                "rel sep_barva_1 40", "rel sep_barva_2 41", "set uhel_separace_2 15", "set poradi_1 2", "codes typ_zkr_1", "save", "duplicate", "save");
            // The printer lookup lists TISK, the subject entered in subjekt_hledspec for group
            // 22002, but not the customer.
            Assert.Contains("TISK | Tiskárna", output);
            Assert.DoesNotContain("ZAK | Zákazník", output);
            // A count of 5 exceeds the four colours of machine 20, so it only warns; a count of 11
            // is shown as 10, the cap on colours.
            Assert.Contains("VAROVÁNÍ: Stroj má nejvýše 4 barev.", output);
            Assert.Contains("pocet_barev = 10", output);
            Assert.Contains("na šířku tašky = na šířku tašky", output);
            // After "set poradi_1 2", the colour that was in slot 2 moves to slot 1, so slot 1
            // holds Magenta (41) with its angle 15. Template 50, proof 51 and PDF 52 are filled
            // from their relations to customer 10.
            Assert.Equal("50|51|52|41|Magenta|15", h.Value("select webflex_template||'|'||tabulka_proof||'|'||tabulka_pdf||'|'||sep_barva_1||'|'||nazev_barvy_1||'|'||uhel_separace_1 from produkt_hlavicka where cislo_subjektu = 61").Replace(".0", ""));
            // Both the saved product 61 and its duplicate 62 get an item line with workplace 53
            // and text 54.
            Assert.Equal("61:53:54,62:53:54", h.Value("select group_concat(cislo_subjektu||':'||pracoviste||':'||text) from produkt_polozka"));
            // The duplicate gets its own separations 3 and 4 rather than sharing 1 and 2, and it
            // takes the next reference counter, 00002.
            Assert.Equal("3|4|00002" + DateTime.Today.ToString("yy"), h.Value("select p.separace_1||'|'||p.separace_2||'|'||s.reference_subjektu from produkt_hlavicka p join subjekty s on s.cislo_subjektu = p.cislo_subjektu where p.cislo_subjektu = 62"));
        }

        [Fact]
        public void Product_DropDownsByFolder_AndSimulationFillsResolution()
        {
            using var h = new Host(Data + @"
insert into subjekty values (70,22032,22902,'K','křížky'),(71,22032,22902,'B','body'),(30,22385,22385,'R1','Rastr');
insert into soutisk_znacky (cislo_subjektu, vlna) values (70,'A'),(71,'N'); insert into rastr_22 (cislo_subjektu, cislo_poradace, reference_subjektu) values (30,22386,'R1');
insert into simulace_22 (cislo_nonsubjektu, stav, rozliseni, mindot) values (7,'A',4000,2);");
            // Folder 22009 offers only the register marks with vlna 'A', so "body" is never
            // listed.
            string output = h.Start("form 22019 new folder=22009", "codes soutisk_co", "codes rastr_1", "rel simulace 7", "show");
            Assert.Contains("soutisk_co = křížky", output);
            Assert.Contains("  křížky = křížky", output);
            Assert.DoesNotContain("body = body", output);
            Assert.Contains("  30 = R1", output);
            // Linking simulation 7 copies its resolution 4000 into the product.
            Assert.Contains("rozliseni = 4000", output);

            // the output device offers the structures of its surface; the machine's defaults, offered, stay
            h.Sql(@"insert into vystupni_zarizeni_22 values (1,'CDI'); insert into struktura_povrchu_22 values (100,'SP1',null),(101,'SP2',null); insert into vztahysubjektu values (24804,100,1);
insert into struktura_plochy_22 values (1,'Hladká',100),(2,'Hrubá',101); insert into struktura_hrany_22 values (1,'Ostrá',100); update parametry_stroje_22 set struktura_plochy=1, struktura_hrany=1;");
            output = h.Start("form 22019 new folder=22006", "rel zakaznik 10", "set pocet_barev 1", "rel sep_barva_1 40", "rel vystupni_zarizeni 1", "show", "codes struktura_plochy_1");
            // The machine defaults, area 1 and edge 1, survive the device change because both are
            // among the values the device offers.
            Assert.Contains("struktura_plochy_1 = 1\n    struktura_hrany_1 = 1", output);
            Assert.DoesNotContain("Hrubá", output);
        }

        [Fact]
        public void Product_ColourWithoutAngle_IsRefused_AndCustomerIsRequired()
        {
            // Clearing every default-angle flag leaves a colour without any angle when none is set
            // explicitly.
            using var h = new Host(Data + "update uhel_separace_22 set vychozi_uhel = 'N';");
            Assert.Contains("CHYBA: Není zadáno: uhel_separace.", h.Start("form 22019 new folder=22006", "rel zakaznik 10", "set pocet_barev 1", "rel sep_barva_1 41", "save"));
            Assert.Contains("CHYBA: Není zadán vztah Produkt - zákazník.", h.Start("form 22019 new folder=22006", "save"));
            Assert.Contains("CHYBA: Položka krivka je chráněna.", h.Start("form 22019 new folder=22006", "set krivka X"));
            Assert.Contains("CHYBA: Položka tiskarna je chráněna.", h.Start("form 22019 new folder=22006", "rel tiskarna 11"));
            // None of the refused scripts above writes a product header.
            Assert.Equal("0", h.Value("select count(*) from produkt_hlavicka"));
        }

        [Fact]
        public void Successor_OfProductCopiesSeparations_OfArtworkGoesToPickedFolder()
        {
            using var h = new Host(Data);
            h.Start("form 22019 new folder=22006", NovyProdukt);
            // A product successor is new record 62, linked from 61 through relation 22071.
            Assert.Contains("Výsledek: 62", h.Start("run 22019 VytvorNaslednika 61"));
            Assert.Equal("61|62", h.Value("select cislo_subjektu||'|'||cislo_vztaz_subjektu from vztahysubjektu where cislo_vztahu = 22071"));
            // The count of 4 is the original's two separations plus the two copies made for the
            // successor.
            Assert.Equal("4", h.Value("select count(*) from separace_22"));

            h.Start("form 22228 new folder=22228", "set nazev_subjektu Motiv", "save");
            // The answer 22007 given after the function call is the folder picked for the artwork
            // successor.
            h.Start("form 22228 63", "run VytvorNaslednika", "22007", "close");
            // Artwork 63 is followed by successor 64, which keeps the name but moves to folder
            // 22007.
            Assert.Equal("22007|Motiv", h.Value("select cislo_poradace||'|'||nazev_subjektu from subjekty where cislo_subjektu = 64"));
            Assert.Equal("63|64", h.Value("select cislo_subjektu||'|'||cislo_vztaz_subjektu from vztahysubjektu where cislo_vztahu = 22371"));
        }

        [Fact]
        public void Artwork_StatesRecordWhoAndWhen_ApprovalNeedsStateP()
        {
            using var h = new Host(Data);
            // Saving state V records the user in vyradil.
            h.Start("form 22228 new folder=22228", "set nazev_subjektu Motiv", "save", "set stav V", "save");
            Assert.Equal("V|1", h.Value("select stav||'|'||vyradil from artwork"));
            Assert.Contains("CHYBA: [00001" + DateTime.Today.ToString("yy") + "] Záznam není ve stavu Přijato.", h.Start("run 22228 Schvaleni 61 schvalil=1"));
            // State P records prijal and clears vyradil, which makes approval possible.
            h.Start("form 22228 61", "set stav P", "save");
            Assert.Equal("P|1|", h.Value("select stav||'|'||prijal||'|'||ifnull(vyradil,'') from artwork"));
            // Approval also needs the approver relation, which is passed as schvalil=1.
            Assert.Contains("CHYBA: Není zadán vztah Telnevex - schválil.", h.Start("run 22228 Schvaleni 61"));
            h.Start("run 22228 Schvaleni 61 schvalil=1");
            // A successful approval sets state S, the approver and today's date.
            Assert.Equal("S|1|" + DateTime.Today.ToString("yyyy-MM-dd"), h.Value("select stav||'|'||schvalil||'|'||substr(datum_schvaleni,1,10) from artwork"));
            h.Start("form 22228 61", "duplicate", "save");
            // A duplicate of an approved artwork starts again in state P with the next reference
            // counter.
            Assert.Equal("P|00002" + DateTime.Today.ToString("yy"), h.Value("select a.stav||'|'||s.reference_subjektu from artwork a join subjekty s on s.cislo_subjektu = a.cislo_subjektu where a.cislo_subjektu = 62"));
        }

        [Fact]
        public void Trimming_AppliedFromMachineParameters_AndInputWindowNeedsAllFourMargins()
        {
            using var h = new Host(Data);
            h.Start("form 22019 new folder=22006", NovyProdukt);
            // Clearing the trim type and the left margin shows that AplikovatOrez refills them
            // from machine parameters row 5.
            h.Sql("update separace_22 set orez = null, orez_vlevo = null");
            h.Start("run 22019 AplikovatOrez 61");
            Assert.Equal("BOX:1,BOX:1", h.Value("select group_concat(orez||':'||orez_vlevo) from separace_22").Replace(".0", ""));
            // Record 1 of class 22280 is protected, so its trim cannot be edited directly.
            Assert.Contains("CHYBA: Záznam je chráněn proti změnám.", h.Start("form 22280 1", "set orez X"));

            // The first Continue, with the bottom margin empty, is refused; the second one, with
            // 8, replaces 4.5, so the margins read 1;2;3;8.
            string output = h.Start("form 22019 61", "input parametry_orezu_1", "set orez_dole", "button Continue", "set orez_dole 8", "button Continue", "save");
            Assert.Contains("CHYBA: Musí být zadány všechnu hodnoty.", output);
            Assert.Equal("1;2;3;8", h.Value("select parametry_orezu_1 from produkt_hlavicka").Replace(".0", ""));
            // Raising the count to 3 still leaves the third trim window protected.
            Assert.Contains("CHYBA: Položka parametry_orezu_3 je chráněna.", h.Start("form 22019 61", "set pocet_barev 3", "input parametry_orezu_3"));
        }

        [Fact]
        public void FormTemplateOfTheFolder_ShorteningByThePolymersCoefficient_OrFromTheMachinesTable()
        {
            using var h = new Host(Data + "insert into subjekty values (70,22016,22016,'POL','Polymer'); insert into polozky_hlavicka (cislo_subjektu, stav, koeficient) values (70,'A',6.5);" +
                "insert into parametry_stroje_22 (cislo_nonsubjektu, stroj, stav, pouzit_tabulkove_zkraceni) values (6, 20, 'A', 'A'); insert into tabulkove_zkraceni_22 (stroj, raportni_delka, zkraceni) values (20, 400, 97.5);");
            // The first show computes the shortening from polymer 70's coefficient 6.5. After
            // parameters row 6, which uses table shortening, is linked, the value comes from the
            // table row for machine 20 with repeat length 400.
            string output = h.Start("form 22019 new folder=22008", "rel zakaznik 10", "set raportni_delka 400", "rel polymer_1 70", "lookup polymer_1", "show", "rel parametry_stroje 6", "rel polymer_1 70", "show");
            Assert.Contains("  POL | Polymer | 70 |", output);
            Assert.Contains("zkraceni_1 = 98.375", output);
            Assert.Contains("zkraceni_1 = 97.5", output);
            // Folder 22008 opens the belt-style template without a montaz item, while folder 22009
            // opens the other template with a montaz default and no repeat length.
            Assert.Contains("  šablona /App/Cyvelin/Synebex/Forms/dw_produkt_pasy_form", output);
            Assert.DoesNotContain("montaz =", output);
            output = h.Start("form 22019 new folder=22009", "show");
            Assert.Contains("  šablona /App/Cyvelin/Synebex/Forms/dw_produkt_vlna_form", output);
            Assert.Contains("montaz = bez nátisku", output);
            Assert.DoesNotContain("raportni_delka =", output);
        }

        [Fact]
        public void RastrForm_OffersTheMinimalDotsAndSavesOne()
        {
            using var h = new Host("insert into mindot_22 (mindot) values (2),(1.5);");
            string output = h.Start("form 22385 new folder=22386", "codes mindot", "set nazev_subjektu R1", "set mindot 2", "save");
            // The values are offered in ascending order, so 1.5 comes before 2 even though 2 was
            // inserted first.
            Assert.Contains("  1.5 = 1.5\n  2 = 2\n", output);
            Assert.Equal("R1|2", h.Value("select nazev_subjektu||'|'||mindot from rastr_22").Replace(".0", ""));
        }

        [Fact]
        public void DefaultAngle_OnlyOne_InkjetMediaFollowTheInkjet_PrinterLookupsOfTemplatesOnlyInGroup22002()
        {
            using var h = new Host(Data + "insert into subjekt_hledspec values (11, 22002); insert into inkjet_22 (cislo_nonsubjektu, inkjet) values (1,'I1'),(2,'I2'); insert into inkjet_medium_22 (cislo_nonsubjektu, medium) values (1,'Papír'),(2,'Fólie'); insert into vztahysubjektu values (23120, 1, 1), (23120, 2, 2);");
            // The seed already marks angle 75 as the default, so a second default angle is
            // refused.
            Assert.Contains("CHYBA: Výchozí úhel separace už je zadán.", h.Start("form 22281 new", "set uhel 30", "set vychozi_uhel A"));
            // Media are filtered through relation 23120, so inkjet I1 offers only Papír.
            string output = h.Start("form 22283 new", "set inkjet I1", "codes inkjet_medium");
            Assert.Contains("Papír = Papír", output);
            Assert.DoesNotContain("Fólie", output);
            // Each pair is a template, proof or PDF class with its printer relation, and each
            // lookup must list only the printer from group 22002.
            foreach (var (cls, relation) in new[] { (22849, 22851), (22852, 22854), (23011, 23012) })
            {
                output = h.Start("form " + cls + " new", "lookup " + relation);
                Assert.Contains("TISK | Tiskárna", output);
                Assert.DoesNotContain("ZAK | Zákazník", output);
            }
        }
    }
}
