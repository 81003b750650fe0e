/*
 * Checks that record classes fill default values in new records, run their checks before saving,
 * offer their code tables and react to their relations. Most cases run form scripts through
 * Host.Start. A few open the database and drive NrsInstance directly, and those calls end with
 * Db.Close before the next Start.
 */
using System;
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>The record classes: defaults, checks, code tables and relation handlers in a form.</summary>
    public class RecordClassTests
    {
        [Fact]
        public void StavZakazkyAndKontrolniList_NewGetDefaults_WindowOffersNoNewOrChange()
        {
            using var h = new Host("insert into subjekty values (2,39,39,'KOS','Petr Kos');");
            // Opening as user 2 lets the test check that the employee default is the logged-in
            // user.
            h.Open(user: 2);
            // The instance of class 22020 is taken with the second argument 22019; after Reset it
            // holds today's date and employee 2, and Update saves it as record 1.
            var inst = NrsInstance.GetInstance(22020, 22019);
            inst.Reset();
            Assert.Equal(DateTime.Today, inst.Master.GetItemDateTime(0, "datum", DateTime.MinValue).Date);
            Assert.Equal(2, inst.Master.GetItemInt32(0, "zamestnanec", 0));
            inst.Update();
            Db.Close();

            // Record 1 is shown as protected, so the state change is refused.
            string output = h.Start("form 22020 1", "set stav 20", "save");
            Assert.Contains("(chráněný)", output);
            Assert.Contains("CHYBA: Záznam je chráněn proti změnám.", output);
            Assert.Contains("CHYBA: V tomto okně nelze založit nový záznam.", h.Start("form 22020 new"));

            h.Open();
            var list = NrsInstance.GetInstance(22299);
            list.Reset();
            Assert.Equal(DateTime.Today, list.Master.GetItemDateTime(0, "datum_potvrzeni", DateTime.MinValue).Date);
            Db.Close();
            Assert.Contains("CHYBA: V tomto okně nelze založit nový záznam.", h.Start("form 22299 new"));
        }

        [Fact]
        public void Defaults_OfNewRecords()
        {
            // A host with no seed is enough, because defaults need no data.
            using var h = new Host();
            Assert.Contains("soucet_na_fakture = S", h.Start("form 22039 new"));
            Assert.Contains("obj_dopravu = N", h.Start("form 22038 new"));
            string polozka = h.Start("form 22016 new");
            Assert.Contains("plati_do = 2020-01-01", polozka);
            Assert.Contains("druh = M", polozka);
            Assert.Contains("k_expedici = N", polozka);
        }

        [Fact]
        public void Checks_BeforeSave()
        {
            using var h = new Host();
            // Either an organisation or a goods group is required, and the goods group alone
            // saves.
            Assert.Contains("CHYBA: Musí být zadána organizace nebo skupina zboží.", h.Start("form 22040 new", "save"));
            Assert.Contains("Zapsán záznam", h.Start("form 22040 new", "set skupina_zbozi 7", "save"));
            // Ten colours is the highest count a machine can have, and 11 is refused.
            Assert.Contains("CHYBA: Stroj může mít nejvýše 10 barev.", h.Start("form 22034 new", "set pocet_barev 11", "save"));
            Assert.Contains("Zapsán záznam", h.Start("form 22034 new", "set pocet_barev 10", "save"));
            // Order accepts 10 through 99, so 100 is refused and 10 saves.
            Assert.Contains("CHYBA: Pořadí může nabývat pouze hodnot z rozmezí 10-99.", h.Start("form 22269 new", "set poradi 100", "save"));
            Assert.Contains("Zapsán záznam", h.Start("form 22269 new", "set poradi 10", "save"));
            // Only the valid 22040 save wrote a provize row, and the refused 11-colour machine
            // wrote nothing.
            Assert.Equal("1", h.Value("select count(*) from provize"));
            Assert.Equal("0", h.Value("select count(*) from pstroje where pocet_barev=11"));
        }

        [Fact]
        public void CodeTables_OfItems()
        {
            using var h = new Host();
            // The vyrobek list offers folders such as 22006 and 22007 but not the order states.
            string ripovani = h.Start("form 22041 new", "codes vyrobek");
            Assert.Contains("22006 = Tašky", ripovani);
            Assert.Contains("22007 = Pytle", ripovani);
            Assert.DoesNotContain("Stavy zakázek", ripovani);
            string den = h.Start("form 22036 new", "codes kod");
            Assert.Contains("P = Pracovní", den);
            Assert.Contains("N = Nepracovni", den);
        }

        [Fact]
        public void RelationHandlers_FillUnitAndWorkerName_AndRefuseSecondWorker()
        {
            using var h = new Host("insert into subjekty values (3,null,null,'KS','kus'),(4,22037,22037,'P1','x'); insert into pracovnik (cislo_subjektu, zamestnanec, kontrolor) values (4,1,'A');");
            // Linking unit subject 3 copies its reference KS into jednotka.
            Assert.Contains("jednotka = KS", h.Start("form 22016 new", "rel merna_jednotka 3", "show"));
            // Employee 1 already has worker record 4, so a second one is refused.
            Assert.Contains("CHYBA: Tento zaměstnanec již má vytvořen záznam pracovníka!", h.Start("form 22037 new", "rel zamestnanec 1"));
            // Record 4 belongs to class 22037, so opening it as class 22038 reports that it does
            // not exist.
            Assert.Contains("CHYBA: Záznam 4 třídy 22038 neexistuje.", h.Start("form 22038 4"));
            h.Sql("insert into subjekty values (2,39,39,'KOS','Petr Kos')");
            // Linking employee 2 copies the employee's name into the worker record.
            Assert.Contains("nazev_subjektu = Petr Kos", h.Start("form 22037 new", "rel zamestnanec 2", "save"));
        }
    }
}
