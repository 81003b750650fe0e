/*
 * Helpers over zakázky records (class 22017), mostly static and working straight on SQL by record
 * number. They cover state checks and listing items with a podminka_pausalu filter that have no
 * evidence row on the operations they match. They also reprice and check evidence, compare its
 * cost with the predkalkulace under a configured tolerance, find and filter printers, move records
 * into archive folders, and write an XML file for a RIP. States are kept in stav_zakazky as the
 * text of a StavZakazky integer, which StavValue produces for every check and write.
 * Je_k_fakturaci and SetStavZakazky work on the loaded master row instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>Instance třídy Zakázky (22017).</summary>
    public class ZakazkyInst : NrsInstance
    {
        /// <summary>
        /// This holds the same number as CislaTrid.Zakazky. It is used here for attribute reads,
        /// messages and the tolerance configuration lookup.
        /// </summary>
        public const int CisloTridy = 22017;

        /// <summary>Hodnota atributu stav_zakazky pro stav.</summary>
        public static string StavValue(StavZakazky stav)
        {
            // Returns the enum's integer as text; a member with value 3 gives "3". Both the state
            // checks and SetStavZakazky rely on this exact form.
            return ((int)stav).ToString();
        }

        /// <summary>Chyba, pokud zakázka není v některém z povolených stavů.</summary>
        public static void KontrolaPovolenychStavu(StavZakazky[] povolene, int zakazka)
        {
            // Reads the stored state straight from the database without loading the record, then
            // runs the string overload.
            KontrolaPovolenychStavu(povolene, zakazka, SqlSelect.GetAttributeString(CisloTridy, zakazka, "stav_zakazky", false));
        }

        /// <summary>Chyba, pokud stav zakázky není některý z povolených.</summary>
        public static void KontrolaPovolenychStavu(StavZakazky[] povolene, int zakazka, string stav)
        {
            // The comparison is textual, so the stored value must equal an allowed state's number
            // exactly. An empty povolene array fails for every state. The message lists the
            // current value and the allowed values joined by ", ".
            if (!povolene.Any(p => StavValue(p) == stav))
                Message.ErrorWithContext(CisloTridy, SqlSelect.GetFolderNumber(zakazka), zakazka, "Zakázka je ve stavu %0, funkce je povolena jen ve stavu %1.",
                    stav, string.Join(", ", povolene.Select(StavValue)));
        }

        /// <summary>Operace postupu a paušální položka, která na ní nebyla odvedena.</summary>
        public class pair
        {
            public int operace_postupu;
            public int polozka;
        }

        /// <summary>Paušální položky, jejichž podmínka platí pro operaci zakázky a které na ní nejsou odvedeny; vrací jejich počet.</summary>
        public static int NeodvedenePausaly(int zakazka, out List<pair> neodvedene)
        {
            // The out list is new on each call, and the return value is its Count.
            neodvedene = new List<pair>();
            // Candidates are item headers of druh 'L' that carry a podminka_pausalu filter number.
            // Ordering by cislo_subjektu fixes the item order of the result.
            Datastore pausaly = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDatastore("select cislo_subjektu, podminka_pausalu from lcs.polozky_hlavicka " +
                "where druh = 'L' and podminka_pausalu > 0 order by cislo_subjektu");
            for (int i = 0; i < pausaly.RowCount(); i++)
            {
                int polozka = pausaly.GetItemInt32(i, "cislo_subjektu");
                string sql = "select lcs.operace_postupu.cislo_nonsubjektu from lcs.operace_postupu where lcs.operace_postupu.zakazka = " + Format.ToSql(zakazka);
                // The item's filter is applied to the operation class, narrowing this zakázka's
                // operations to those the condition holds for; sql is changed in place through
                // ref.
                SqlParser.ApplyFiltersToSelect(ref sql, OperacePostupuInst.CisloTridy, 0, new BigFilter(pausaly.GetItemInt32(i, "podminka_pausalu")));
                // The appended clause drops operations that already have an evidence row for this
                // zakázka and item. Example: item 10 matches operations 5 and 7, item 12 matches
                // 7, and evidence books item 12 on 7. The list is then (5,10),(7,10) and the count
                // is 2.
                SqlSelect.GetInt32Array(sql + " and not exists (select 1 from lcs.evidence e where e.zakazka = " + Format.ToSql(zakazka) +
                    " and e.operace_postupu = lcs.operace_postupu.cislo_nonsubjektu and e.polozka = " + Format.ToSql(polozka) + ") order by 1", out Int32Array operace);
                foreach (int op in operace) neodvedene.Add(new pair { operace_postupu = op, polozka = polozka });
            }
            return neodvedene.Count;
        }

        /// <summary>Přepočet prodejních a/nebo kalkulačních cen odvedení zakázky.</summary>
        public static void PrepocetCen(int zakazka, bool prodejni, bool kalkulacni)
        {
            // Every evidence row of the zakázka is repriced in turn. One booking instance is
            // reused: it is loaded, repriced with the two flags passed through unchanged, and
            // saved for each number.
            SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.evidence where zakazka = " + Format.ToSql(zakazka), out Int32Array odvedeni);
            OdvedeniOperaceInst inst = (OdvedeniOperaceInst)NrsInstance.GetInstance(OdvedeniOperaceInst.CisloTridy);
            foreach (int odvedeni1 in odvedeni)
            {
                inst.Retrieve(odvedeni1);
                inst.PrepocetCeny(prodejni, kalkulacni);
                inst.Update();
            }
        }

        /// <summary>Žádné odvedení zakázky nezůstalo nezkalkulované.</summary>
        public static bool Zkalkulovano(int zakazka)
        {
            // True when no evidence row is still at vyuc_fak 'N', including a zakázka with no
            // evidence at all.
            return SqlSelect.GetInt32("select count(*) from lcs.evidence where vyuc_fak = 'N' and zakazka = " + Format.ToSql(zakazka)) == 0;
        }

        /// <summary>Zkalkulovaná odvedení jsou zkontrolovaná, zakázka to má v kontrole evidence.</summary>
        public static void OznacOdvedeniZaZkontrolovane(int zakazka)
        {
            // Only rows at 'K' move to 'C', and rows at 'N' stay as they are. The zakázka gets
            // kontrola_evidence 'A' in every case, which Zkontrolovano then reports as true.
            SqlSelect.ExecuteNonQuery("update lcs.evidence set vyuc_fak = 'C' where vyuc_fak = 'K' and zakazka = " + Format.ToSql(zakazka));
            SqlSelect.ExecuteNonQuery("update lcs.zakazky set kontrola_evidence = 'A' where cislo_subjektu = " + Format.ToSql(zakazka));
        }

        /// <summary>Odvedení zakázky byla zkontrolována.</summary>
        public static bool Zkontrolovano(int zakazka)
        {
            // True only for the exact text "A"; any other value is false.
            return SqlSelect.GetAttributeString(CisloTridy, zakazka, "kontrola_evidence", false) == "A";
        }

        /// <summary>1 nad tolerancí předkalkulace, -1 pod ní, 0 v toleranci (procento z konfigurace zakázek).</summary>
        public static int PorovnejCeny(decimal cenaZakazky, decimal cenaPredkalkulace)
        {
            // The tolerance is a percentage of the predkalkulace's absolute value, taken from
            // tolerance_predkalkulace with 0 as the default. Example: for 1000 at 5 % the
            // tolerance is 50. Then 1060 returns 1, 940 returns -1, and 1050 returns 0 because the
            // limits are inclusive.
            decimal tolerance = Math.Abs(cenaPredkalkulace) * Noris.Cyvelin.Srv.Globals.GetConfigurationItem<decimal>(CisloTridy, "tolerance_predkalkulace", 0m) / 100m;
            if (cenaZakazky - cenaPredkalkulace > tolerance) return 1;
            if (cenaPredkalkulace - cenaZakazky > tolerance) return -1;
            return 0;
        }

        /// <summary>Cena zakázky je v toleranci ceny její předkalkulace.</summary>
        public static bool OdvedeniVToleranci(int zakazka)
        {
            // Sums cena_var over the zakázka's evidence rows whose item header has kontrola 'A'.
            decimal cenaZakazky = SqlSelect.GetDecimal("select sum(e.cena_var) from lcs.evidence e join lcs.polozky_hlavicka ph on ph.cislo_subjektu = e.polozka " +
                "where ph.kontrola = 'A' and e.zakazka = " + Format.ToSql(zakazka));
            decimal cenaPredkalkulace = SqlSelect.GetDecimal("select sum(pp.cena) from lcs.zakazky z join lcs.predkalkulace_polozka pp on pp.cislo_subjektu = z.predkalkulace " +
                "join lcs.polozky_hlavicka ph on ph.cislo_subjektu = pp.polozka where ph.kontrola = 'A' and z.cislo_subjektu = " + Format.ToSql(zakazka))
                - SqlSelect.GetDecimal("select 0.01 * isnull(ph.sleva, 0) * ph.cena_celk from lcs.zakazky z " +
                "join lcs.predkalkulace_hlavicka ph on ph.cislo_subjektu = z.predkalkulace where z.cislo_subjektu = " + Format.ToSql(zakazka));
            return PorovnejCeny(cenaZakazky, cenaPredkalkulace) == 0;
        }

        /// <summary>Kontaktní osoby organizace.</summary>
        public static Int32Array GetKontaktOsoba(int organizace)
        {
            SqlSelect.GetInt32Array("select cislo_subjektu from lcs.kontaktni_osoby where cislo_organizace = " + Format.ToSql(organizace) +
                " order by cislo_subjektu", out Int32Array osoby);
            return osoby;
        }

        /// <summary>Tiskárna zákazníka (vztah 22007), jinak 0.</summary>
        public static int GetTiskarna(int zakaznik)
        {
            // Follows relation 22007 from the customer; with several related records the lowest
            // number is taken.
            return SqlSelect.GetInt32("select min(cislo_vztaz_subjektu) from lcs.vztahysubjektu where cislo_vztahu = 22007 and cislo_subjektu = " + Format.ToSql(zakaznik), 0);
        }

        /// <summary>Filtr výběru tiskárny: tiskárny zákazníka a zákazník sám, jen organizace ze skupiny tiskáren 22002.</summary>
        public static void TiskarnaRelationFillParams(RelationFillEventArgs e, int zakaznik)
        {
            if (zakaznik > 0)
            {
                SqlSelect.GetInt32Array("select cislo_vztaz_subjektu from lcs.vztahysubjektu where cislo_vztahu = 22007 " +
                    "and cislo_subjektu = " + Format.ToSql(zakaznik), out Int32Array subjekty);
                // The customer is added beside its related records, so it can be chosen as its own
                // printer.
                subjekty.Add(zakaznik);
                // Reached only for zakaznik above 0.
                e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.organizace.cislo_subjektu", "lcs.organizace.cislo_subjektu in (" + Format.ToSql(subjekty) + ")");
            }
            // Added in every case; for zakaznik 0 or less it is the only expression on the column.
            e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.organizace.cislo_subjektu",
                "lcs.organizace.cislo_subjektu in ( select cislo_subjektu from lcs.subjekt_hledspec where cislo_selected = 22002)");
        }

        /// <summary>Stav fakturace zakázky dovoluje fakturaci ("1", k fakturaci).</summary>
        public bool Je_k_fakturaci()
        {
            // Reads the loaded master row, so the record must be retrieved first; only the text
            // "1" gives true.
            return Master.GetItemString(0, "stav_fakturace", "") == "1";
        }

        /// <summary>Přesune zakázku a její předkalkulaci do archivních pořadačů z konfigurace zakázek.</summary>
        public static void Archivace(int zakazka, NrsCowley caller)
        {
            // Configuration is read per the zakázka's current folder, so each folder can name its
            // own archives.
            int poradac = SqlSelect.GetFolderNumber(zakazka);
            int archivZakazky = Noris.Cyvelin.Srv.Globals.GetConfigurationItem<int>(poradac, "archiv_zakazky", 0);
            // A value of 0 means archiv_zakazky is not configured and is reported as an error.
            if (archivZakazky == 0)
                Message.ErrorWithContext(CisloTridy, poradac, zakazka, "V konfiguraci zakázek není zadán archiv zakázek.");
            _Presun(zakazka, archivZakazky);
            int predkalkulace = SqlSelect.GetAttributeInt32(CisloTridy, zakazka, "predkalkulace", false, 0);
            int archivPredkalkulace = Noris.Cyvelin.Srv.Globals.GetConfigurationItem<int>(poradac, "archiv_predkalkulace", 0);
            // The predkalkulace moves only when the zakázka has one and an archive for it is
            // configured. Otherwise it stays, while the zakázka still moves.
            if (predkalkulace > 0 && archivPredkalkulace > 0) _Presun(predkalkulace, archivPredkalkulace);
            Message.InfoWithContext(CisloTridy, archivZakazky, zakazka, "Zakázka archivována.");
        }

        /// <summary>
        /// Writes the folder number straight into both lcs.subjekty and lcs.zakazky by
        /// cislo_subjektu, for whatever subject is passed, the predkalkulace included.
        /// </summary>
        static void _Presun(int subjekt, int poradac)
        {
            SqlSelect.ExecuteNonQuery("update lcs.subjekty set cislo_poradace = " + Format.ToSql(poradac) + " where cislo_subjektu = " + Format.ToSql(subjekt));
            SqlSelect.ExecuteNonQuery("update lcs.zakazky set cislo_poradace = " + Format.ToSql(poradac) + " where cislo_subjektu = " + Format.ToSql(subjekt));
        }

        /// <summary>Zapíše XML pro RIP této zakázky.</summary>
        public void XmlRipCreate(bool finalniVerze)
        {
            // Uses this instance's RecordNumber, so the loaded record must already be saved.
            XmlRipCreate(RecordNumber, finalniVerze);
        }

        /// <summary>Zapíše XML pro RIP zakázky (zakázka, produkt, separace) do adresáře z konfigurace zakázek, jeden soubor na zakázku.</summary>
        public static void XmlRipCreate(int zakazka, bool finalniVerze)
        {
            var z = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDataRow("select reference_subjektu, nazev_subjektu, cislo_poradace, vyrobek from lcs.zakazky " +
                "where cislo_subjektu = " + Format.ToSql(zakazka));
            // A zakázka that is not found ends the method without a file.
            if (z == null) return;
            // The output directory comes from the configuration of the zakázka's folder. An empty
            // or nonexistent directory also ends the method quietly.
            string adresar = Noris.Cyvelin.Srv.Globals.GetConfigurationItem<string>(Datastore.GetItem<int>(z, "cislo_poradace"), "adresar_pro_xml_rip", "");
            if (string.IsNullOrEmpty(adresar) || !System.IO.Directory.Exists(adresar)) return;
            var p = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDataRow("select * from lcs.produkt_hlavicka " +
                "where cislo_subjektu = " + Format.ToSql(Datastore.GetItem<int>(z, "vyrobek")));
            var produkt = new XElement("produkt");
            if (p != null)
            {
                produkt.Add(new XAttribute("reference", Convert.ToString(p["reference_subjektu"])), new XAttribute("nazev", Convert.ToString(p["nazev_subjektu"])));
                // Product columns separace_1 to separace_10 may each point to a separation row. A
                // DBNull column or a row not found is skipped, and poradi keeps the slot number,
                // so slots 1 and 3 give poradi 1 and 3.
                for (int i = 1; i <= 10; i++)
                {
                    var s = p["separace_" + i] is DBNull ? null : Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDataRow("select * from lcs.separace_22 " +
                        "where cislo_nonsubjektu = " + Format.ToSql(p["separace_" + i]));
                    if (s == null) continue;
                    // rastr holds a record number and is written out as that record's reference
                    // text.
                    produkt.Add(new XElement("separace", new XAttribute("poradi", i),
                        new XElement("barva", s["nazev_barvy"]), new XElement("uhel", s["uhel_separace"]), new XElement("lineatura", s["lineatura"]),
                        new XElement("rastr", SqlSelect.GetReference(Datastore.GetItem<int>(s, "rastr"))), new XElement("orez", s["orez"]),
                        new XElement("orez_vlevo", s["orez_vlevo"]), new XElement("orez_vpravo", s["orez_vpravo"]),
                        new XElement("orez_nahore", s["orez_nahore"]), new XElement("orez_dole", s["orez_dole"])));
                }
            }
            // The root rip carries finalni_verze A or N and holds a zakazka element and the
            // produkt element. produkt has no attributes or children when the product row is
            // missing.
            var xml = new XElement("rip", new XAttribute("finalni_verze", finalniVerze ? "A" : "N"),
                new XElement("zakazka", new XAttribute("reference", Convert.ToString(z["reference_subjektu"])),
                    new XAttribute("nazev", Convert.ToString(z["nazev_subjektu"]))), produkt);
            // The file is named after the zakázka's reference plus .xml, so a later call for the
            // same zakázka overwrites the earlier file.
            xml.Save(System.IO.Path.Combine(adresar, Convert.ToString(z["reference_subjektu"]) + ".xml"));
        }

        /// <summary>Nastaví stav zakázky.</summary>
        public void SetStavZakazky(StavZakazky stav)
        {
            // Writes the same text form as StavValue into the master row only, as
            // UvolnitDoVyrobyCwl does before calling Update.
            DataContainer.SetItem(Master, 0, "stav_zakazky", StavValue(stav));
        }
    }
}
