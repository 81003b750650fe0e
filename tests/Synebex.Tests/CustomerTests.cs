/*
 * Drives customer creation, the customer form, customer numbers and the orders' configuration form
 * through Host.Start. Each test scripts form commands as input lines and checks the printed output
 * and the stored rows. Organisations 5 (ACME) and 6 (BETA) are the shared starting data.
 */
using Noris.Srv;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>Customers, their numbers and the orders' configuration.</summary>
    public class CustomerTests
    {
        const string Organizace =
            "insert into subjekty values (5,50,12,'ACME','Tiskárna Ácme'),(6,50,12,'BETA','Beta'); insert into organizace (cislo_subjektu) values (5),(6);";

        [Fact]
        public void CreateZakaznika_MakesOneCustomerPerOrganisation_AndReportsExisting()
        {
            using var h = new Host(Organizace);
            h.Start("run 12 create_zakaznika 5");
            // Organisation 5 already got its customer in the run before. Only 6 gets a new
            // customer, and ACME is reported as an error.
            string output = h.Start("run 12 create_zakaznika 5,6");
            Assert.Contains("CHYBA: [ACME] Organizace již má vytvořen záznam zákazníka.", output);
            Assert.Equal("1", h.Value("select count(*) from zakaznik where organizace=5"));
            Assert.Equal("1", h.Value("select count(*) from zakaznik where organizace=6"));
            // A newly created customer starts with dtp set to N.
            Assert.Equal("N", h.Value("select dtp from zakaznik where organizace=6"));
        }

        [Fact]
        public void ZakaznikForm_FillsDtpName_ChecksItsRules_AndRefusesSecondCustomer()
        {
            // Only template 1 has class 22397 and kind F. Template 3 has the right class but kind
            // T, and the lookup must leave it out.
            using var h = new Host(Organizace + "insert into template values (1,'Dodací list PDF',22397,'F'),(2,'Faktura',65,'F'),(3,'Jiný',22397,'T');");
            string output = h.Start("form 22031 new", "rel organizace 5", "set nazev_dtp acme", "rel pdf_dodaci_list 1", "lookup pdf_dodaci_list", "save");
            // The DTP name is made from the organisation name "Tiskárna Ácme", with the accents
            // dropped, the letters in upper case and the space turned into an underscore. The
            // later lower-case "acme" is refused.
            Assert.Contains("nazev_dtp = TISKARNA_ACME", output);
            Assert.Contains("Název DTP může obsahovat pouze velká písmena, číslice a podtržítko.", output);
            Assert.Contains("pdf_dodaci_list_nazev = Dodací list PDF", output);
            Assert.Contains("1 | Dodací list PDF | 22397 | F", output);
            Assert.DoesNotContain("Jiný", output);

            output = h.Start("form 22031 new", "rel organizace 5", "show");
            Assert.Contains("CHYBA: Organizace již má vytvořen záznam zákazníka.", output);
            // Only the output after the last "Třída" header is checked, so the refused
            // organisation must not show in the final show.
            Assert.DoesNotContain("organizace = 5", output.Substring(output.LastIndexOf("Třída")));

            output = h.Start("form 22031 1", "set nazev_dtp", "set dtp A", "set tiskova_tabulka A", "set tiskova_tabulka N", "save");
            Assert.Contains("CHYBA: Zákazník nemá vyplněn název DTP.", output);
            // The save without a DTP name is refused, so the stored row still has dtp N and empty
            // format and name fields.
            Assert.Equal("N||", h.Value("select dtp||'|'||ifnull(tiskova_tabulka_format,'')||'|'||ifnull(nazev_dtp,'') from zakaznik"));
        }

        [Fact]
        public void ZakaznickaCisla_MakesOrFindsSubjects_AndRelatesThemToTheRecord()
        {
            // Subject 7 already exists in folder 22147 with reference B2.
            using var h = new Host(Organizace + "insert into subjekty values (7,22147,13,'B2',null);");
            // The input is given with literal backslash-n separators. A1 is new and becomes
            // subject 8, and B2 resolves to 7. The second run repeats A1.
            string output = h.Start("form 12 5", "run ZakaznickaCisla vstup=A1\\n B2\\n", "save", "run ZakaznickaCisla vstup=A1", "save");
            Assert.Contains("Zapsán záznam 8 třídy 13", output);
            Assert.Equal("A1", h.Value("select reference_subjektu from subjekty where cislo_subjektu=8 and cislo_poradace=22147"));
            // After both runs the record has exactly one relation 22517 to each of 7 and 8.
            // Repeating A1 adds no second link and leaves B2's link in place.
            Assert.Equal("7,8", h.Value("select group_concat(cislo_vztaz_subjektu) from (select cislo_vztaz_subjektu from vztahysubjektu where cislo_vztahu=22517 and cislo_subjektu=5 order by 1)"));
            Assert.Contains("CHYBA: ", h.Start("run 12 ZakaznickaCisla 5 vstup=K-9"));
        }

        [Fact]
        public void ZakazkyConfig_PointsRelationsAtTheirClasses_AndTestsTheDtpDirectory()
        {
            using var h = new Host("insert into zakazky_config (cislo_nonsubjektu, cislo_poradace, adresar_pro_dtp_archiv) values (1, 22017, '" + System.IO.Path.GetTempPath() + "');");
            // The directory test is run three times: on the temp folder, which passes, on a
            // missing path and on an empty value.
            string output = h.Start("form 22022 1", "lookup poradac_faktur", "lookup archiv_predkalkulace", "lookup archiv_zakazky", "button test_adresar_pro_dtp_archiv",
                "set adresar_pro_dtp_archiv /neni/takovy", "button test_adresar_pro_dtp_archiv", "set adresar_pro_dtp_archiv", "button test_adresar_pro_dtp_archiv", "set tolerance_predkalkulace 5", "save");
            Assert.Contains("Vztah na třídu 65,", output);
            Assert.Contains("Vztah na třídu 22005,", output);
            Assert.Contains("Vztah na třídu 22017,", output);
            Assert.Contains("INFO: OK.", output);
            Assert.Contains("CHYBA: Adresář /neni/takovy je nedostupný.", output);
            Assert.Contains("CHYBA: Adresář musí být zadán.", output);
            // The tolerance is stored as a real number, so 5 reads back as 5.0.
            Assert.Equal("22017|5.0", h.Value("select cislo_poradace||'|'||tolerance_predkalkulace from zakazky_config"));
        }
    }
}
