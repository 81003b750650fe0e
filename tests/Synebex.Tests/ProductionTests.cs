/*
 * Drives an order through its production procedure on a shared seed: order 30 in state 10 with two
 * stages and three active workplaces, plus one inactive workplace. GenerujPostup builds the
 * operations, UvolnitDoVyroby releases the order, and the movement functions shift its current
 * operation, while the forms and state functions guard what may change in each state. Some tests
 * mix scripted Start runs with direct NrsInstance calls. Every direct call sits between h.Open and
 * Db.Close, and Db.Close comes before the next Start.
 */
using System;
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Orders through production: procedure, release, moving between operations, checks.</summary>
    public class ProductionTests
    {
        /// <summary>Order 30 "na příjmu" with two stages (PRE 10, TISK 20) and three active workplaces (P1, P2 in PRE, T1 in TISK).</summary>
        const string Zakazka = @"
insert into subjekty values (10,22269,22269,'PRE','Předtisk'),(11,22269,22269,'TISK','Tisk'),(15,41,41,'PRAHA','Praha'),(16,41,41,'BRNO','Brno'),
 (20,22015,22015,'P1','Příprava'),(21,22015,22015,'P2','Montáž'),(22,22015,22015,'T1','Tisk desky'),(23,22015,22015,'X','Neaktivní'),(30,22017,22017,'Z001','Zakázka 1');
insert into planovaci_skupina_22 (cislo_subjektu, poradi) values (10,10),(11,20);
insert into pracoviste (cislo_subjektu,aktivni,skupina,poradi) values (20,'A',10,1),(21,'A',10,2),(22,'A',11,1),(23,'N',10,3);
insert into zakazky (cislo_subjektu, stav_zakazky) values (30,'10');
insert into etapa_zakazky (zakazka,vyrobni_etapa,expozitura,poradi,kolo_etapy) values (30,10,15,10,1),(30,11,15,20,1);";

        /// <summary>
        /// Returns a host whose order 30 is already released, in state 20 with operation 1 current:
        /// ops 1 (P1) and 2 (P2) belong to stage 1, and op 3 (T1) to stage 2. The caller disposes
        /// it.
        /// </summary>
        static Host Released()
        {
            var h = new Host(Zakazka);
            h.Start("run 22017 GenerujPostup 30");
            h.Start("run 22017 UvolnitDoVyroby 30");
            return h;
        }

        [Fact]
        public void GenerujPostup_CreatesOperationsOfActiveWorkplacesWhoseFilterMatches_AndAsksBeforeRegenerating()
        {
            // The filter on workplace 21 needs branch 16, but both stages have branch 15, so P2 is
            // skipped; the inactive workplace X is always skipped.
            using var h = new Host(Zakazka + "insert into filters (nazev,cislo_tridy,podminka) values ('jen Brno',22295,'lcs.etapa_zakazky.expozitura = 16'); update pracoviste set filtr=1 where cislo_subjektu=21;");
            h.Start("run 22017 GenerujPostup 30");
            // Operation order is numbered in steps of 10 within each stage, so P1 and T1 both get
            // 10.
            Assert.Equal("20:10:1:N,22:10:2:N", h.Value("select group_concat(operace||':'||poradi||':'||etapa||':'||rucni_modifikace) from (select * from operace_postupu order by cislo_nonsubjektu)"));

            // Answering "n" to the regenerate question leaves the procedure unwritten.
            string output = h.Start("run 22017 GenerujPostup 30", "n");
            Assert.Contains("OTÁZKA: Postup již existuje. Přegenerovat?", output);
            Assert.DoesNotContain("Zapsán", output);
            h.Sql("update etapa_zakazky set expozitura=16 where cislo_nonsubjektu=1");
            // Once stage 1 moves to branch 16, the filter matches, and regenerating with "a" adds
            // P2 as the second step of stage 1, with order 20.
            Assert.Contains("INFO: [Z001] K zakázce již postup existuje. Bude přepsán.", h.Start("run 22017 GenerujPostup 30", "a"));
            Assert.Equal("20:10,21:20,22:10", h.Value("select group_concat(operace||':'||poradi) from (select * from operace_postupu order by operace)"));
        }

        [Fact]
        public void StateFunctions_FollowTheStateRules()
        {
            using var h = new Host(Zakazka);
            Assert.Contains("CHYBA: [Z001] Zakázka nemá žádnou operaci postupu.", h.Start("run 22017 UvolnitDoVyroby 30"));
            h.Start("run 22017 GenerujPostup 30");
            h.Start("run 22017 UvolnitDoVyroby 30");
            Assert.Equal("20|1", h.Value("select stav_zakazky||'|'||aktualni_operace from zakazky"));
            Assert.Contains("funkce je povolena jen ve stavu 10", h.Start("run 22017 UvolnitDoVyroby 30"));
            // After the pause, the resume check allows only state 20, while VratitNaPrijem, which
            // allows 20 and 30, still succeeds. So the paused order is in state 30.
            Assert.Contains("INFO: [Z001] Zakázka Z001 pozastavena.", h.Start("run 22017 PozastaveniZakazky 30"));
            Assert.Contains("funkce je povolena jen ve stavu 20", h.Start("run 22017 PozastaveniZakazky 30"));
            h.Start("run 22017 VratitNaPrijem 30");
            // Returning to intake resets the state to 10 and clears the current operation.
            Assert.Equal("10|", h.Value("select stav_zakazky||'|'||ifnull(aktualni_operace,'') from zakazky"));
            Assert.Contains("funkce je povolena jen ve stavu 20, 30", h.Start("run 22017 VratitNaPrijem 30"));
        }

        [Fact]
        public void PosliDal_VratitZpet_OpakujEtapu_MoveTheCurrentOperation()
        {
            using var h = Released();
            // The order gets an open tracking row, worker 1 and leader 30, and order 31 follows
            // order 30 as its leader.
            h.Sql("insert into sledovani_22 (operace_postupu, zakazka) values (1, 30); insert into subjekty values (31,22017,22017,'Z002','Zakázka 2'); " +
                  "insert into zakazky (cislo_subjektu,stav_zakazky,leader,zamek) values (31,'20',30,'N'); update zakazky set leader=30, pracovnik=1 where cislo_subjektu=30;");
            h.Start("run 22017 posli_dal 30");
            // Moving from op 1 to op 2 sets the current operation to 2 and the plan state to N.
            Assert.Equal("2|N", h.Value("select aktualni_operace||'|'||stav_plan from zakazky where cislo_subjektu=30"));
            Assert.Equal("1", h.Value("select count(*) from sledovani_22 where datum_ukonceni is not null"));
            // The newest state-history row records the left workplace 20 and worker 1.
            Assert.Equal("30|20|1", h.Value("select zakazka||'|'||pracoviste||'|'||zamestnanec from stav_zakazky order by cislo_nonsubjektu desc limit 1"));
            Assert.Equal("1", h.Value("select zahajil from operace_postupu where cislo_nonsubjektu=2"));

            h.Start("run 22017 posli_dal 30");
            Assert.Equal("3", h.Value("select aktualni_operace from zakazky where cislo_subjektu=30"));
            // The second move crosses into stage 2, so stage 1 gets an end date.
            Assert.NotEqual("", h.Value("select datum_ukonceni from etapa_zakazky where cislo_nonsubjektu=1"));
            // The same move detaches follower 31: its leader is cleared, it is locked and it takes
            // worker 1.
            Assert.Equal("|A|1", h.Value("select ifnull(leader,'')||'|'||zamek||'|'||pracovnik from zakazky where cislo_subjektu=31"));
            // Op 3 is the last one, so a further move finds no next operation.
            Assert.Contains("Nepodařilo se dohledat následující operaci.", h.Start("run 22017 posli_dal 30"));

            // Moving back clears op 3's start and stage 1's end date again.
            h.Start("run 22017 vratit_zpet 30");
            Assert.Equal("2", h.Value("select aktualni_operace from zakazky where cislo_subjektu=30"));
            Assert.Equal("", h.Value("select datum_zahajeni from operace_postupu where cislo_nonsubjektu=3"));
            Assert.Equal("", h.Value("select datum_ukonceni from etapa_zakazky where cislo_nonsubjektu=1"));

            h.Start("run 22017 OpakujEtapu 30 oprava_na_naklady=A");
            h.Start("run 22017 OpakujEtapu 30 oprava_na_naklady=N");
            Assert.Equal("1", h.Value("select aktualni_operace from zakazky where cislo_subjektu=30"));
            // Two repeats give opakovani 2. Only the first, charged to costs (A), counts in
            // pocet_oprav, and oprava shows the N of the last run.
            Assert.Equal("2|1|2|N", h.Value("select kolo_etapy||'|'||pocet_oprav||'|'||opakovani||'|'||oprava from etapa_zakazky where cislo_nonsubjektu=1"));

            h.Sql("update zakazky set stav_zakazky='30' where cislo_subjektu=30");
            Assert.Contains("funkce je povolena jen ve stavu 20", h.Start("run 22017 posli_dal 30"));
        }

        [Fact]
        public void TechnologickyPostup_OffersToGenerate_ListsOperations_AndRunsItsMenu()
        {
            using var h = new Host(Zakazka);
            // The script answers "a" to generate a procedure, selects row 1, confirms deletion of
            // that operation with "a", and then releases the order from the window menu.
            string output = h.Start("run 22017 TechnologickyPostup 30", "a", "select myDataForm 1", "menu delete_oper", "a", "menu UvolnitDoVyroby", "show", "close");
            Assert.Contains("OTÁZKA: Zakázka nemá definovanou žádnou operaci postupu. Vygenerovat nový postup?", output);
            // 20.10 joins the stage order 20 with the operation order 10, as for T1.
            Assert.Contains("poradi = 20.10", output);
            Assert.Contains("menu posli_dal (Pošli dál)", output);
            Assert.Contains("Smazán záznam 2 třídy 22296.", output);
            Assert.Equal("20|1", h.Value("select stav_zakazky||'|'||aktualni_operace from zakazky"));
            // Three generated operations minus the deleted one leave two.
            Assert.Equal("2", h.Value("select count(*) from operace_postupu"));
        }

        [Fact]
        public void OperacePostupuForm_NumbersChecksAndGuardsOperations()
        {
            using var h = Released();
            h.Sql("insert into subjekty values (50,0,0,'U1','Útvar 1'); update etapa_zakazky set utvar=50 where cislo_nonsubjektu=1; insert into kontrolni_list_22 (operace_postupu) values (2); insert into evidence (operace_postupu) values (3);");
            // Operations can be added only from the procedure window, not as a new form record.
            Assert.Contains("CHYBA: V tomto okně nelze založit nový záznam.", h.Start("form 22296 new"));
            // The operation added to stage 2 defaults to order 20. The order 1000 is refused, and
            // 15 is saved.
            string output = h.Start("run 22017 TechnologickyPostup 30", "menu add_oper", "rel etapa 2", "rel operace 21", "show", "set poradi 1000", "save", "set poradi 15", "save", "close", "close");
            Assert.Contains("poradi = 20", output);
            Assert.Contains("reference = P2", output);
            Assert.Contains("CHYBA: Pořadí může nabývat pouze hodnot z rozmezí 1-999.", output);
            // The order's revenue unit is taken from stage 1's unit 50.
            Assert.Equal("50", h.Value("select utvar_vynosu from zakazky"));

            // Op 1 is started by the release, op 3 has a recorded output, and only op 2 can be
            // deleted; its check-list rows go with it.
            Assert.Contains("CHYBA: [1] Nelze smazat zahájenou operaci postupu!", h.Start("form 22296 1", "delete"));
            Assert.Contains("Nelze smazat operaci postupu, na kterou existuje Odvedení operace!", h.Start("form 22296 3", "delete"));
            Assert.Contains("Smazán záznam 2 třídy 22296.", h.Start("form 22296 2", "delete"));
            Assert.Equal("0", h.Value("select count(*) from kontrolni_list_22"));

            h.Sql("update operace_postupu set zahajil=1 where cislo_nonsubjektu=3");
            // Op 3 is now started, so op 1 cannot be moved ahead of it, and its order stays 10.
            Assert.Contains("CHYBA: Nelze uložit operaci před operací 3 jež byla zahájena", h.Start("form 22296 1", "set poradi 11", "save"));
            Assert.Equal("10", h.Value("select poradi from operace_postupu where cislo_nonsubjektu=1"));
        }

        [Fact]
        public void EtapaZakazky_RoundUnitOrderAndGuards()
        {
            using var h = new Host(Zakazka + "insert into subjekty values (51,0,0,'U2','Útvar 2'); insert into utvar_vyrobni_etapy (expozitura,vyrobni_etapa,utvar) values (16,null,50),(16,11,51);");
            Assert.Contains("CHYBA: V tomto okně nelze založit nový záznam.", h.Start("form 22295 new"));
            // Stage records can neither be created nor deleted from this form.
            Assert.Contains("CHYBA: Záznam nelze smazat.", h.Start("form 22295 1", "delete"));
            // Branch 16 with stage 11 matches the specific unit row 51, which wins over the row
            // with no stage (50); the order 20 comes from planning group 11.
            h.Start("form 22295 1", "rel vyrobni_etapa 11", "rel expozitura 16", "save");
            Assert.Equal("20|51", h.Value("select poradi||'|'||utvar from etapa_zakazky where cislo_nonsubjektu=1"));

            // Open gives direct access to the record classes, and Db.Close must come before the
            // next scripted Start.
            h.Open();
            var etapa = NrsInstance.GetInstance(22295);
            etapa.Reset();
            // A new stage defaults to round 1.
            Assert.Equal(1, etapa.Master.GetItemInt32(0, "kolo_etapy"));
            Db.Close();
            h.Start("run 22017 GenerujPostup 30");
            h.Open();
            // Once the stage has operations, deleting it throws, and the message is kept in
            // Message.Log.
            Assert.Throws<NrsException>(() => NrsInstance.Delete(22295, 2));
            Assert.Contains("K etapě existují operace postupu.", string.Join("\n", Message.Log));
            Db.Close();
        }

        [Fact]
        public void KontrolniList_ListsTheChecksWhoseConditionMatches_AndTickingWritesTheList()
        {
            using var h = Released();
            // K1 applies to workplace 20 with no condition. K2 needs filter 1 (order > 10), and K3
            // needs neither operator nor controller confirmation.
            h.Sql(@"insert into subjekty values (40,22303,22298,'K1','Rozměry'),(41,22303,22298,'K2','Barva'),(42,22303,22298,'K3','Jiná');
insert into filters (nazev,cislo_tridy,podminka) values ('f',22296,'lcs.operace_postupu.poradi > 10'),('g',22295,'1=1');
insert into kontrola_operace_22 (cislo_subjektu, reference_subjektu, nazev_subjektu, potvrzuje_operator, potvrzuje_kontrolor, podminka_kontroly) values (40,'K1','Rozměry','A','A',null),(41,'K2','Barva','A','N',1),(42,'K3','Jiná','N','N',null);
insert into vztahysubjektu values (22938,40,20),(22938,41,20),(22938,41,21),(22938,42,20);");
            string output = h.Start("run 22017 KontrolniList 30", "set myDataForm 0 potvrdit_operatorem A", "set myDataForm 0 potvrdit_kontrolorem A", "show", "close");
            Assert.Contains("Okno: Kontrolní list pro zakázku Z001 Zakázka 1 a operaci Příprava", output);
            // Op 1 has order 10, which fails K2's filter, and K3 is never listed.
            Assert.DoesNotContain("Barva", output);
            Assert.DoesNotContain("Jiná", output);
            Assert.Contains("datum_potvrzeni_kontrolor = " + DateTime.Today.ToString("yyyy-MM-dd"), output);
            // Ticking both boxes writes one operator row (N) and one controller row (A), both for
            // worker 1.
            Assert.Equal("N:1,A:1", h.Value("select group_concat(kontrolor||':'||zamestnanec) from (select * from kontrolni_list_22 where operace_postupu=1 and kontrola=40 order by 1)"));

            // Op 2 has order 20, so K2 is listed; cancelling it stores the mark Z.
            Assert.Contains("reference_subjektu = K2", h.Start("run 22296 kontrolni_list 2", "set myDataForm 0 zruseno A", "close"));
            Assert.Equal("Z", h.Value("select kontrolor from kontrolni_list_22 where operace_postupu=2"));
            // Op 3 runs at workplace 22, which has no checks at all.
            Assert.Contains("nebyly nalezeny žádné kontroly k potvrzení", h.Start("run 22296 kontrolni_list 3"));

            string lookup = h.Start("form 22298 40", "lookup podminka_kontroly");
            // The condition lookup offers only filters of class 22296, so filter g of class 22295
            // is absent.
            Assert.Contains("1 | 1 | f | 22296", lookup);
            Assert.DoesNotContain("| g |", lookup);
        }

        [Fact]
        public void PodminkaGenerovani_WritesTheNewFilterAndReportsTheChange()
        {
            using var h = new Host(Zakazka);
            // The answer typed after the function call becomes the workplace's generation
            // condition, stored as a new filter.
            Assert.Contains("INFO: [P1] Vytvořen filtr 1.", h.Start("run 22015 PodminkaGenerovani 20", "lcs.etapa_zakazky.poradi = 20"));
            string output = h.Start("run 22015 PodminkaGenerovani 20", "lcs.etapa_zakazky.poradi = 10");
            // Changing the condition writes filter 2 in place of filter 1 and reports both the old
            // and the new text.
            Assert.Contains("Filtr 1 nahrazen filtrem 2.", output);
            Assert.Contains("Podmínka změněna z \"lcs.etapa_zakazky.poradi = 20\" na \"lcs.etapa_zakazky.poradi = 10\".", output);
            Assert.Equal("2|22295", h.Value("select p.filtr||'|'||f.cislo_tridy from pracoviste p join filters f on f.cislo_filtru=p.filtr where p.cislo_subjektu=20"));
            // An empty answer writes nothing.
            Assert.DoesNotContain("Zapsán", h.Start("run 22015 PodminkaGenerovani 20", ""));
        }

        [Fact]
        public void OperaceForm_CodesDefaultsOrderAndItsOwnFilter()
        {
            using var h = new Host(Zakazka + "insert into filters (nazev,cislo_tridy,podminka) values ('f',22295,'1=1'); update pracoviste set filtr=1 where cislo_subjektu=20;");
            // The order is first missing, which is refused for an active operation; 100 is then
            // out of range, and 5 finally saves.
            string output = h.Start("form 22015 new", "codes koncovy_typ", "set aktivni A", "save", "set poradi 100", "save", "set poradi 5", "save");
            Assert.Contains("E = Expedice", output);
            Assert.Contains("planovani = N", output);
            Assert.Contains("CHYBA: Aktivní operace musí mít nastaveno pořadí.", output);
            Assert.Contains("CHYBA: Pořadí může nabývat pouze hodnot z rozmezí 1-99.", output);
            Assert.Contains("Zapsán záznam", output);

            h.Start("form 22015 20", "duplicate", "save");
            // Duplicating workplace 20 copies its filter into a second filter with the same name
            // and condition.
            Assert.Equal("2|f|1=1", h.Value("select count(*)||'|'||min(nazev)||'|'||min(podminka) from filters"));
            Assert.NotEqual("1", h.Value("select filtr from pracoviste order by cislo_subjektu desc limit 1"));
            // Deleting workplace 20 also deletes its own filter, record 1 of class 575.
            Assert.Contains("Smazán záznam 1 třídy 575.", h.Start("form 22015 20", "delete", "close"));
            Assert.Equal("1", h.Value("select count(*) from filters"));
        }
    }
}
