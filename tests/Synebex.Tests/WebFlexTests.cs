/*
 * Tests the order functions that create, update, open, delete and complete WebFlex proofing
 * projects against a WebFlexServer started for each test instance. The constructor picks a free
 * loopback port and starts the server with one account and a temporary file where it keeps
 * projects. Dispose stops the server and deletes that file. Data builds a Host whose inet_konfig
 * holds the request URLs with TEMP_ placeholders, plus two orders of one product: Z60 with dtp and
 * Z65 without.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Synebex.Tests
{
    /// <summary>WebFlex proofing: the functions of orders against the replacement server started here.</summary>
    public class WebFlexTests : IDisposable
    {
        readonly string _projects = Path.GetTempFileName();
        readonly int _port;
        readonly WebFlexServer _server;

        public WebFlexTests()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so that the server can bind the same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The server accepts one account; its password matches the exchange_address that Data
            // gives employee 1.
            _server = new WebFlexServer(_port, _projects, new[] { "novak:heslo" });
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            File.Delete(_projects);
        }

        Host Data()
        {
            string url = "http://127.0.0.1:" + _port + "/";
            string login = "user=TEMP_USERNAME&password=TEMP_PASSWORD";
            // The password is taken from the employee's exchange_address, as the OpenProject URL
            // below shows once TEMP_USERNAME and TEMP_PASSWORD are filled in.
            return new Host($@"update zamestnanci set exchange_address = 'heslo' where cislo_subjektu = 1;
insert into inet_konfig values ('WebflexCreateProject', '{url}create?{login}&name=TEMP_NAME&description=TEMP_DESCRIPTION&template=TEMP_TEMPLATE'),
 ('WebflexCreateUpdate', '{url}update?{login}&id=TEMP_ID&description=TEMP_DESCRIPTION'), ('WebflexDeleteProject', '{url}delete?{login}&id=TEMP_ID'),
 ('WebflexProjectDetails', '{url}project?{login}&id=TEMP_ID');
insert into subjekty values (50,22849,22849,'T1','Šablona'),(61,22006,22019,'P61','Taška žlutá'),(60,22017,22017,'Z60','Zakázka 60'),(65,22017,22017,'Z65','Zakázka 65');
insert into template_22 (cislo_subjektu, nazev_subjektu) values (50,'Šablona');
insert into produkt_hlavicka (cislo_subjektu, cislo_poradace, reference_subjektu, nazev_subjektu, webflex_template) values (61,22006,'P61','Taška žlutá',50);
insert into zakazky (cislo_subjektu,cislo_poradace,reference_subjektu,stav_zakazky,vyrobek,dtp,c_tisku) values (60,22017,'Z60','10',61,'A','T1&A'),(65,22017,'Z65','10',61,'N',null);");
        }

        [Fact]
        public void Project_CreatedForDtpOrders_UpdatedOpenedAndDeleted()
        {
            using var h = Data();
            // Z65 lacks dtp and is reported, but Z60 is still created and gets project id 1.
            Assert.Contains("CHYBA: Zakázka Z65 nemá zaškrtnuto dtp.", h.Start("run 22017 CreateProject 60,65"));
            Assert.Equal("1", h.Value("select webflex_id from zakazky where cislo_subjektu = 60"));
            // The project description is the print number followed by the product name without
            // diacritics. The '&' in the print number must survive the query string intact.
            Assert.Equal("P\t1\tP61\tT1&A Taska zluta\tŠablona", File.ReadAllText(_projects).Trim());
            Assert.Contains("VAROVÁNÍ: Zakázka Z60 už má vyplněno webflex_id.", h.Start("run 22017 CreateProject 60"));
            // Running CreateProject again on an order that has an id only warns and does not
            // create a second project.
            Assert.Single(File.ReadAllLines(_projects));

            h.Sql("update zakazky set c_tisku = 'T2 & B' where cislo_subjektu = 60");
            Assert.Contains("VAROVÁNÍ: Zakázka Z65 nemá vyplněno webflex_id.", h.Start("run 22017 UpdateProject 60,65"));
            // The update sends the new print number, spaces and '&' included.
            Assert.Contains("\tT2 & B Taska zluta\t", File.ReadAllText(_projects));
            Assert.Contains("OTEVŘÍT: http://127.0.0.1:" + _port + "/project?user=novak&password=heslo&id=1", h.Start("run 22017 OpenProject 60"));
            Assert.Contains("CHYBA: Musí být vybrána právě jedna zakázka.", h.Start("run 22017 OpenProject 60,65"));

            h.Sql("update zakazky set stav_korektury = 'F', kolo_korektury = 2 where cislo_subjektu = 60");
            h.Start("run 22017 DeleteProject 60");
            // Deleting clears webflex_id and resets the proofing state to N and the round to 0.
            Assert.Equal("|N|0", h.Value("select ifnull(webflex_id,'')||'|'||stav_korektury||'|'||kolo_korektury from zakazky where cislo_subjektu = 60"));
            Assert.Equal("", File.ReadAllText(_projects).Trim());
        }

        [Fact]
        public void Errors_BadLoginUnknownProjectAndNoServer_ReachTheUser_AndStatusFunctionIsWithdrawn()
        {
            using var h = Data();
            h.Sql("update zamestnanci set exchange_address = 'spatne'");
            Assert.Contains("CHYBA: WebFlex: chybné uživatelské jméno nebo heslo.", h.Start("run 22017 CreateProject 60"));
            h.Sql("update zamestnanci set exchange_address = 'heslo'; update zakazky set webflex_id = '9' where cislo_subjektu = 60");
            Assert.Contains("CHYBA: WebFlex: projekt neexistuje.", h.Start("run 22017 DeleteProject 60"));
            // A failed delete leaves the order's id unchanged.
            Assert.Equal("9", h.Value("select webflex_id from zakazky where cislo_subjektu = 60"));
            Assert.Contains("CHYBA: Funkce na nastavení stavu korektury byla zrušena.", h.Start("run 22017 SetStavKorektury 60"));
            _server.Stop();
            // Once the server is stopped, the error names the URL of the request that failed.
            Assert.Contains("CHYBA: WebFlex není dostupný: http://127.0.0.1:" + _port + "/update?", h.Start("run 22017 UpdateProject 60"));
        }

        [Fact]
        public void CompleteProject_WritesFinalRipXmlAndMarksTheOrder()
        {
            using var h = Data();
            // The XML target directory is the test's own directory, so the written file can be
            // read back.
            h.Sql("insert into zakazky_config (cislo_poradace, adresar_pro_xml_rip) values (22017, '" + h.Dir + "')");
            h.Start("run 22017 CompleteProject 60");
            Assert.Equal("A", h.Value("select webflex_ukoncen from zakazky where cislo_subjektu = 60"));
            Assert.Contains("finalni_verze=\"A\"", File.ReadAllText(Path.Combine(h.Dir, "Z60.xml")));
        }
    }
}
