/*
 * Builds, for the one selected invoice, an HTML workbook that Excel opens as a protected sheet,
 * and saves it in code page 1250 as FV<nazev_subjektu>.xls in a folder the user picks.
 * ExportProSchvaleni writes the styles and sheet options, an organisation block and two header
 * rows. It then writes one summary row per run of invoice entries sharing a parent record, each
 * followed by one hidden row per entry. Each row carries a letter tag and record numbers in hidden
 * leading columns. Excel formulas split each summary price between organisation 1 and the extra
 * organisations by editable percentage cells, and convert the extra shares with a rate from
 * _GetKurz; htmlize escapes each database text placed in a cell.
 */
using ASOL.Framework.Shared;
using LCS.Accounting;
using LCS.MIS;
using Noris.LCS.Accounting;
using Noris.LCS.Accounting.Asol;
using Noris.LCS.Accounting.Interfaces;
using Noris.Srv;
using Noris.Srv.Text;
using Noris.Util.OutputInterface;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Noris.Cyvelin.Synebex
{
    internal class ExportProSchvaleniCwl : NrsCowley
    {
        #region members

        /// <summary>
        /// Search and replacement strings for htmlize: each CRLF in a text becomes an HTML line
        /// break followed by the same CRLF.
        /// </summary>
        const string nl = "<BR>\r\n";
        const string lf = "\r\n";

        /// <summary>
        /// Faktura
        /// </summary>
        NrsInstance fv;

        /// <summary>
        /// Number of organisations besides organisation 1. It sets how many 4-column blocks follow
        /// the 11 fixed columns, how many extra organisation rows are written and how many padding
        /// rows follow them; see pO.
        /// </summary>
        int pocetOrganizaci = 1;

        #endregion

        #region executor handlers

        /// <summary>
        /// The export reads only RecordNumbers[0], so outside configuration mode any other number
        /// of selected records is reported as an error.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {            
            if (this.RecordNumbers.Count != 1 && !ConfigMode)
                Message.Error("Funkce musí být spuštěna pro jeden záznam!");
        }
        #endregion

        #region public methods
        public void ExportProSchvaleni()
        {
            // Loads the selected invoice into fv. Its nazev_subjektu serves both as the file-name
            // suffix and as the invoice number shown in the title row.
            fv = NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber);
            fv.Retrieve(RecordNumbers[0]);
            string f_num = fv.Master.GetItemString(0, "nazev_subjektu");

            // The folder dialog starts in the temp directory. The .xls extension makes Excel open
            // the HTML, whose windows-1250 meta charset matches the encoding used when the file is
            // written at the end.
            string fileName = Path.Combine(IOTunnel.Directory.FolderBrowserDialog("Uložení souboru", IOTunnel.Directory.GetTempDirectory()), "FV" + f_num + ".xls");
            StringBuilder exportText = new StringBuilder();

            // Hlavicka
            exportText.Append("<html xmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\n");
            exportText.Append(" xmlns:x=\"urn:schemas-microsoft-com:office:excel\"\r\n");
            exportText.Append("xmlns=\"http://www.w3.org/tr/REC-html40\">\r\n\r\n");

            exportText.Append("<head>\r\n");
            exportText.Append("<meta http-equiv=Content-Type content=\"text/html; charset=windows-1250\">\r\n");
            exportText.Append("<meta name=ProgId content=Excel.Sheet>\r\n");
            exportText.Append("<title>Plán</title>\r\n");

            // The default td style locks every cell. Only gat2 (percentage shares) and gat3
            // (inputs such as WBS and order number) are unlocked, so with ProtectContents set
            // below those are the only editable cells. gat1 and gat2 show fractions as percent,
            // gat4 and gat8 two decimals, gat9 six decimals.
            exportText.Append("<style>\r\n");
            exportText.Append("table\r\n");
            exportText.Append("\t{mso-displayed-decimal-separator:\"\\,\";\r\n");
            exportText.Append("\tmso-displayed-thousand-separator:\" \";}\r\n");
            exportText.Append("td\r\n");
            exportText.Append("\t{mso-style-parent:style0;\r\n");
            exportText.Append("\tpadding-top:1px;\r\n");
            exportText.Append("\tpadding-right:1px;\r\n");
            exportText.Append("\tpadding-left:1px;\r\n");
            exportText.Append("\tmso-ignore:padding;\r\n");
            exportText.Append("\tcolor:windowtext;\r\n");
            exportText.Append("\tfont-size:9.0pt;\r\n");
            exportText.Append("\tfont-weight:normal;\r\n");
            exportText.Append("\tfont-style:normal;\r\n");
            exportText.Append("\ttext-decoration:none;\r\n");
            exportText.Append("\tfont-family:\"Arial CE\", sans-serif;\r\n");
            exportText.Append("\tfont-style:normal;\r\n");
            exportText.Append("\tmso-font-charset:238;\r\n");
            exportText.Append("\tmso-number-format:General;\r\n");
            exportText.Append("\ttext-align:general;\r\n");
            exportText.Append("\ttext-decoration:none;\r\n");
            exportText.Append("\tvertical-align:top;\r\n");
            exportText.Append("\tmso-protection:locked visible;\r\n");
            exportText.Append("\twhite-space:nowrap;\r\n");
            exportText.Append("\tmso-rotate:0;}\r\n");
            exportText.Append(".gat1\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:right;\r\n");
            exportText.Append("\tmso-number-format:0%;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat2\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:right;\r\n");
            exportText.Append("\tbackground:#CCFFFF;\r\n");
            exportText.Append("\tmso-number-format:0%;\r\n");
            exportText.Append("\tmso-protection:unlocked visible;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat3\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:left;\r\n");
            exportText.Append("\tbackground:#CCFFFF;\r\n");
            exportText.Append("\tmso-protection:unlocked visible;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat4\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:right;\r\n");
            exportText.Append("\tmso-number-format:\"0\\.00\";\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat5\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\tfont-weight:bold;\r\n");
            exportText.Append("\ttext-align:center;\r\n");
            exportText.Append("\tbackground:#FFFF99;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat6\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tfont-size:12.0pt;\r\n");
            exportText.Append("\ttext-align:center;\r\n");
            exportText.Append("\tfont-weight:bold;\r\n");
            exportText.Append("\tmso-number-format:\"\\@\";\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat7\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat8\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:right;\r\n");
            exportText.Append("\tmso-number-format:\"0\\.00\";\r\n");
            exportText.Append("\tbackground:#FFFF99;\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append(".gat9\r\n");
            exportText.Append("\t{\r\n");
            exportText.Append("\tborder:.5pt solid windowtext;\r\n");
            exportText.Append("\ttext-align:right;\r\n");
            exportText.Append("\tmso-number-format:\"\\#\\,\\#\\#0\\.000000\";\r\n");
            exportText.Append("\t}\r\n");
            exportText.Append("</style>\r\n");

            // Freezes the top 11 rows, which must equal the rows written before the first entry
            // row (1 blank, 2 titles, 6 organisation rows, 2 header rows), and turns on sheet
            // protection.
            exportText.Append("<!--[if gte mso 9]><xml>\r\n");
            exportText.Append(" <x:ExcelWorkbook>\r\n");
            exportText.Append("  <x:ExcelWorksheets>\r\n");
            exportText.Append("   <x:ExcelWorksheet>\r\n");
            exportText.Append("    <x:Name>Invoice export</x:Name>\r\n");
            exportText.Append("    <x:WorksheetOptions>\r\n");
            exportText.Append("     <x:Print>\r\n");
            exportText.Append("      <x:ValidPrinterInfo/>\r\n");
            exportText.Append("      <x:PaperSizeIndex>9</x:PaperSizeIndex>\r\n");
            exportText.Append("      <x:HorizontalResolution>300</x:HorizontalResolution>\r\n");
            exportText.Append("      <x:VerticalResolution>300</x:VerticalResolution>\r\n");
            exportText.Append("     </x:Print>\r\n");
            exportText.Append("     <x:Selected/>\r\n");
            exportText.Append("     <x:DoNotDisplayGridlines/>\r\n");
            exportText.Append("     <x:LeftColumnVisible>1</x:LeftColumnVisible>\r\n");
            exportText.Append("     <x:FreezePanes/>\r\n");
            exportText.Append("     <x:FrozenNoSplit/>\r\n");
            exportText.Append("     <x:SplitHorizontal>11</x:SplitHorizontal>\r\n");
            exportText.Append("     <x:TopRowBottomPane>11</x:TopRowBottomPane>\r\n");
            exportText.Append("     <x:ActivePane>3</x:ActivePane>\r\n");
            exportText.Append("     <x:Panes>\r\n");
            exportText.Append("      <x:Pane>\r\n");
            exportText.Append("       <x:Number>3</x:Number>\r\n");
            exportText.Append("       <x:ActiveCol>2</x:ActiveCol>\r\n");
            exportText.Append("      </x:Pane>\r\n");
            exportText.Append("      <x:Pane>\r\n");
            exportText.Append("       <x:Number>2</x:Number>\r\n");
            exportText.Append("       <x:ActiveRow>2</x:ActiveRow>\r\n");
            exportText.Append("       <x:ActiveCol>3</x:ActiveCol>\r\n");
            exportText.Append("      </x:Pane>\r\n");
            exportText.Append("     </x:Panes>\r\n");
            exportText.Append("     <x:ProtectContents>True</x:ProtectContents>\r\n");
            exportText.Append("     <x:ProtectObjects>True</x:ProtectObjects>\r\n");
            exportText.Append("     <x:ProtectScenarios>True</x:ProtectScenarios>\r\n");
            exportText.Append("    </x:WorksheetOptions>\r\n");
            exportText.Append("   </x:ExcelWorksheet>\r\n");
            exportText.Append("  </x:ExcelWorksheets>\r\n");
            exportText.Append("  <x:WindowHeight>6795</x:WindowHeight>\r\n");
            exportText.Append("  <x:WindowWidth>11340</x:WindowWidth>\r\n");
            exportText.Append("  <x:WindowTopX>360</x:WindowTopX>\r\n");
            exportText.Append("  <x:WindowTopY>75</x:WindowTopY>\r\n");
            exportText.Append("  <x:ProtectStructure>False</x:ProtectStructure>\r\n");
            exportText.Append("  <x:ProtectWindows>False</x:ProtectWindows>\r\n");
            exportText.Append(" </x:ExcelWorkbook>\r\n");
            exportText.Append("</xml><![endif]-->\r\n");

            exportText.Append("</head>\r\n");
            exportText.Append("<body>\r\n");

            int i, j;
            // pO is the total column count: 11 fixed columns (tag, two hidden numbers, reference,
            // name, quantity, CZK price, then organisation 1's price, WBS, order number and share)
            // plus 4 per extra organisation. With pocetOrganizaci = 1 it is 15. The cells and
            // colspans of every row below add up to pO.
            int pO = 11 + 4 * pocetOrganizaci;

            exportText.Append("<table border=0 cellpadding=0 cellspacing=0 style='border-collapse:collapse;'>\r\n");

            // Columns A–C (tag, record number, parent or organisation number) are hidden. Column F
            // is hidden too; it holds the quantity in entry rows and the exchange rate in
            // organisation rows.
            exportText.Append("<col width=0 style='display:none;'>\r\n");
            exportText.Append("<col width=0 style='display:none;'>\r\n");
            exportText.Append("<col width=0 style='display:none;'>\r\n");
            exportText.Append("<col >\r\n");
            exportText.Append("<col >\r\n");
            exportText.Append("<col width=100 style='display:none;'>\r\n");
            exportText.Append("<col width=100 >\r\n");
            exportText.Append("<col width=100 >\r\n");
            exportText.Append("<col >\r\n");
            exportText.Append("<col >\r\n");
            exportText.Append("<col >\r\n");

            for (i = 0; i < pocetOrganizaci; i++)
            {
                exportText.Append("<col width=100>\r\n");
                exportText.Append("<col >\r\n");
                exportText.Append("<col >\r\n");
                exportText.Append("<col >\r\n");
            }

            // Row 1 holds only the tag N and a blank span over the remaining pO-1 columns.
            exportText.Append("<tr>\r\n  <td>N</td>\r\n  <td colspan='" + Convert.ToString(pO - 1) + "'>&nbsp;</td>\r\n</tr>\r\n");

            exportText.Append("<tr>\r\n  <td>E</td>\r\n");
            exportText.Append("  <td colspan='2'>&nbsp;</td>\r\n");
            // Title rows 2–3: the colspan pO-3 fills the row after the tag and a 2-column blank.
            exportText.Append("  <td class='gat6' colspan='" + Convert.ToString(pO - 3) + "'>Přehled evidence k faktuře číslo " + f_num + "</td>\r\n</tr>\r\n");

            exportText.Append("<tr>\r\n  <td>E</td>\r\n");
            exportText.Append("  <td colspan='2'>&nbsp;</td>\r\n");
            exportText.Append("  <td class='gat6' colspan='" + Convert.ToString(pO - 3) + "'>SYNEBEX, s.r.o.</td>\r\n</tr>\r\n");

            // Organizace akceptujici fakturu
            exportText.Append("<tr>\r\n  <td>O</td>\r\n");
            // Row 4 is organisation 1, taken from the invoice's organizace. Its C and E cells
            // ("1." and the name) feed the CONCATENATE group header written later, which addresses
            // row 4 directly.
            exportText.Append("  <td>" + fv.Master.GetItemInt32(0, "organizace").ToString() + "</td>\r\n");
            exportText.Append("  <td>1.&nbsp;</td>\r\n");
            exportText.Append("  <td class='gat5'>Organizace 1:</td>\r\n");
            exportText.Append("  <td class='gat7'>" + htmlize(SqlSelect.GetName(fv.Master.GetItemInt32(0, "organizace"))) + "</td>\r\n");
            exportText.Append("  <td colspan='" + Convert.ToString(pO - 5) + "'></td>\r\n</tr>\r\n");

            // Per extra organisation: its number (0 when none), its currency code (empty or EUR)
            // and its rate (1 when there is no currency).
            int[] o_organizace = new int[pocetOrganizaci];
            decimal[] kurz_dle_org = new decimal[pocetOrganizaci];
            string[] kod_meny_dle_org = new string[pocetOrganizaci];

            for (i = 0; i < pocetOrganizaci; i++)
            {
                o_organizace[i] = 0;
                kod_meny_dle_org[i] = "";
                kurz_dle_org[i] = 1;

                // Extra organisation n is read from parameter column organizace_n, starting at
                // organizace_2. A missing column or a non-positive value leaves the row without a
                // name or currency and with rate 1. Any positive organisation gets EUR and the
                // newest rate of the configured rate type, default "PK".
                if (Params.ColumnsContains("organizace_" + Convert.ToString(i+2)))
                {
                    o_organizace[i] = Params.GetItemInt32(0, "organizace_" + Convert.ToString(i + 2));
                    if (o_organizace[i] > 0) kod_meny_dle_org[i] = "EUR";
                    if (!string.IsNullOrEmpty(kod_meny_dle_org[i])) kurz_dle_org[i] = _GetKurz(kod_meny_dle_org[i], fv.Configuration.GetItem<string>("typ_kursu", "PK"));
                }

                // Rows 5 to 4+pocetOrganizaci. The rate lands in column F of row 5+i, which the
                // price formulas of the entry rows address absolutely.
                exportText.Append("<tr>\r\n  <td>O</td>\r\n");
                exportText.Append("  <td>" + Convert.ToString(o_organizace[i]) + "</td>\r\n");
                exportText.Append("  <td>" + Convert.ToString(i+2) + ".&nbsp;</td>\r\n");
                exportText.Append("  <td class='gat5'>Organizace " + Convert.ToString(i + 2) + ":</td>\r\n");
                exportText.Append("  <td class='gat3'><span style='mso-spacerun:yes'>" +
                    (o_organizace[i] > 0 ? htmlize(SqlSelect.GetName(o_organizace[i])) : " ") +
                    "</span></td>\r\n");
                exportText.Append("  <td class='gat9' x:num='" + kurz_dle_org[i].ToString() + "'>" + Format.NumberToString(kurz_dle_org[i], "L20;D6;T0;Z1") + "</td>\r\n");
                exportText.Append("  <td colspan='" + Convert.ToString(pO - 6) + "'>&nbsp;</td>\r\n</tr>\r\n");
            }

            // Pads the organisation block to 6 rows (rows 4–9) so that the header rows land on
            // rows 10–11, just above the frozen split. With pocetOrganizaci = 1 it adds four blank
            // rows; above 5 it adds none.
            for (i = 0; i < 5-pocetOrganizaci; i++)
            {
                exportText.Append("<tr>\r\n" +
                        "  <td>E</td>\r\n" +
                        "  <td colspan='" + Convert.ToString(pO - 1) + "'>&nbsp;</td>\r\n</tr>\r\n");
            }

            // Header row 10: the D–G titles span both header rows. Each organisation's 4-column
            // title is a CONCATENATE of its "n." cell and its name cell, e.g. C4 and E4 for
            // organisation 1, C5 and E5 for the first extra one.
            exportText.Append("<tr>\r\n  <td>E</td>\r\n  <td colspan='2'>&nbsp;</td>\r\n");
            exportText.Append("  <td rowspan='2' class='gat5'>Zakázka</td>\r\n");
            exportText.Append("  <td rowspan='2' class='gat5'>Název</td>\r\n");
            exportText.Append("  <td rowspan='2' class='gat5'>Počet</td>\r\n");
            exportText.Append("  <td rowspan='2' class='gat5'>Cena celkem<BR>CZK</td>\r\n");

            exportText.Append("  <td x:fmla='=CONCATENATE($C" + Convert.ToString(4) + ",$E" + Convert.ToString(4) +
                ")' class='gat5' colspan='4'>Organizace 1</td>\r\n");

            for (i = 0; i < pocetOrganizaci; i++)
            {
                exportText.Append("  <td x:fmla='=CONCATENATE($C" + Convert.ToString(5 + i) + ",$E" + Convert.ToString(5 + i) +
                    ")' class='gat5' colspan='4'> </td>\r\n");
            }

            exportText.Append("</tr>\r\n");

            // Row 11 labels the four columns of each block. Extra organisations show their
            // currency code, which is empty when no organisation was given.
            exportText.Append("<tr>\r\n  <td>E</td>\r\n  <td colspan='2'>&nbsp;</td>\r\n");
            exportText.Append("  <td class='gat5'>Cena (1) / CZK</td>\r\n");
            exportText.Append("  <td class='gat5'>WBS (1)</td>\r\n");
            exportText.Append("  <td class='gat5'>Číslo objednávky (1)</td>\r\n");
            exportText.Append("  <td class='gat5'>% podíl (1)</td>\r\n");

            for (i = 0; i < pocetOrganizaci; i++)
            {
                exportText.Append("  <td class='gat5'>Cena (" + Convert.ToString(i + 2) + ") / " + kod_meny_dle_org[i] + "</td>\r\n");
                exportText.Append("  <td class='gat5'>WBS (" + Convert.ToString(i + 2) + ")</td>\r\n");
                exportText.Append("  <td class='gat5'>Číslo objednávky (" + Convert.ToString(i + 2) + ")</td>\r\n");
                exportText.Append("  <td class='gat5'>% podíl (" + Convert.ToString(i + 2) + ")</td>\r\n");
            }

            exportText.Append("</tr>\r\n");

            string pocet, pocetTxt, kcZaklad;
            decimal kc_zaklad, kc_zaklad_zakazka;
            // zakazka holds the grouping key of the current run. int.MinValue differs from every
            // key the loop can produce, so entry 0 always opens a summary row.
            int zakazka = int.MinValue;
            Int32Array parentNumbers = null;

            // R1C1 formulas resolved relative to the cell holding them. pom_txt1 sits in
            // organisation 1's share column K and yields 1 minus the share 4 columns right (column
            // O) minus the cell 8 columns right, which is empty when pocetOrganizaci = 1.
            string pom_txt1 = "=1-INDIRECT(ADDRESS(0,4,4,FALSE),FALSE)-INDIRECT(ADDRESS(0,8,4,FALSE),FALSE)";
            // pom_txt2 multiplies column G of the same row (the CZK total) by the share 3 columns
            // right of the cell, and extra organisations also divide by their rate. Example: total
            // 1000, share 30 % in O and rate 25 give K = 70 %, H = 700 and L = 1000 × 0.3 / 25 =
            // 12.
            string pom_txt2 = "=INDIRECT(ADDRESS(0,7,3,FALSE),FALSE) * INDIRECT(ADDRESS(0,3,4,FALSE),FALSE)";

            for (i = 0; i < fv.Entries.RowCount(); i++)
            {
                // parentNumbers receives the relation 22320 targets of entry i. When its last
                // element is 0, the entry gets -i as its key, so such entries never merge with
                // each other or with a positive parent; entry 0 gets key 0.
                fv.EntriesRelations.GetRelations(22320, i, ref parentNumbers);
                if (parentNumbers[parentNumbers.Count - 1] == 0) parentNumbers[0] = -1 * i;

                pocet = fv.Entries.GetItemDecimal(i, "pocet").ToString();
                pocetTxt = Format.NumberToString(fv.Entries.GetItemDecimal(i, "pocet"), "L20;D6;T0;Z1");
                kc_zaklad = fv.Entries.GetItemDecimal(i, "cena_zaklad");
                kcZaklad = System.Convert.ToString(kc_zaklad);

                // A summary row is written whenever the key changes, so only consecutive entries
                // are grouped. Parents 7, 7, 9, 7 give summaries for 7 (entries 0–1), for 9 and
                // for 7 again.
                if (zakazka != parentNumbers[0])
                {
                    zakazka = parentNumbers[0];
                    kc_zaklad_zakazka = kc_zaklad;

                    // For a positive key, adds the cena_zaklad of the following entries while they
                    // share the parent. parentNumbers is overwritten here and fetched again for
                    // the next outer row. For a non-positive key the sum stays the entry's own
                    // price.
                    for (j = i + 1; j < fv.Entries.RowCount(); j++)
                    {
                        if (zakazka > 0)
                        {
                            fv.EntriesRelations.GetRelations(22320, j, ref parentNumbers);
                            if (zakazka == parentNumbers[0]) kc_zaklad_zakazka += fv.Entries.GetItemDecimal(j, "cena_zaklad");
                            else break;
                        }
                    }

                    // Summary row tagged H, with the entry's cislo_subjektu and the key. A parent
                    // shows its reference and name with a blank quantity; an entry without a
                    // parent shows its index, its own name and its quantity.
                    exportText.Append("<tr>\r\n");
                    exportText.Append("  <td>H</td>\r\n");
                    exportText.Append("  <td>" + Convert.ToString(fv.Entries.GetItemInt32(i, "cislo_subjektu")) + "</td>\r\n");
                    exportText.Append("  <td>" + Convert.ToString(zakazka) + "</td>\r\n");
                    exportText.Append("  <td class='gat5'>");
                    if (zakazka > 0) exportText.Append(htmlize(SqlSelect.GetReference(zakazka)));
                    else exportText.Append(Convert.ToString(i));
                    exportText.Append("</td>\r\n");
                    exportText.Append("  <td class='gat5'>");
                    if (zakazka > 0) exportText.Append(htmlize(SqlSelect.GetName(zakazka)));
                    else exportText.Append(htmlize(fv.Entries.GetItemString(i, "nazev")));
                    exportText.Append("</td>\r\n");
                    if (zakazka > 0) exportText.Append("  <td class='gat4'></td>\r\n");
                    else exportText.Append("  <td class='gat4' x:num='" + pocet + "'>" + pocetTxt + "</td>\r\n");
                    // Organisation 1 gets the price formula, blank unlocked WBS and order cells,
                    // and the share formula shown as 100 until Excel recalculates. Each extra
                    // organisation gets a price formula divided by its rate in R(5+j)C6, plus an
                    // editable share starting at 0.
                    exportText.Append("  <td class='gat8' x:num='" + kc_zaklad_zakazka.ToString() + "'>" + Format.NumberToString(kc_zaklad_zakazka, "L20;D6;T0;Z1") + "</td>\r\n");
                    exportText.Append("  <td class='gat4' x:fmla='" + pom_txt2 + "'>0</td>\r\n");
                    exportText.Append("  <td class='gat3'> </td>\r\n");
                    exportText.Append("  <td class='gat3'> </td>\r\n");
                    exportText.Append("  <td class='gat1' x:fmla='" + pom_txt1 + "'>100</td>\r\n");


                    for (j = 0; j < pocetOrganizaci; j++)
                    {
                        string txt = " / INDIRECT(ADDRESS(" + (5 + j).ToString() + ",6,1,FALSE),FALSE)";
                        exportText.Append("  <td class='gat4' x:fmla='" + pom_txt2 + txt + "'>0</td>\r\n");
                        exportText.Append("  <td class='gat3'> </td>\r\n");
                        exportText.Append("  <td class='gat3'> </td>\r\n");
                        exportText.Append("  <td class='gat2' x:num='0'>0</td>\r\n");
                    }
                }

                // Hidden detail row tagged P for every entry, holding its object and line numbers,
                // the group key, its quantity and its price.
                exportText.Append("<tr");
                exportText.Append(" style='display:none'");
                exportText.Append(">\r\n");
                exportText.Append("  <td>P</td>\r\n");
                exportText.Append("  <td>" + Convert.ToString(fv.Entries.GetItemInt32(i, "cislo_objektu")) + "</td>\r\n");
                exportText.Append("  <td>" + Convert.ToString(zakazka) + "</td>\r\n");
                exportText.Append("  <td class='gat7'>" + Convert.ToString(fv.Entries.GetItemInt32(i, "cislo_radky")) + "</td>\r\n");
                exportText.Append("  <td class='gat7'>" + htmlize(fv.Entries.GetItemString(i, "nazev")) + "</td>\r\n");
                exportText.Append("  <td class='gat9' x:num='" + pocet + "'>" + pocetTxt + "</td>\r\n");
                exportText.Append("  <td class='gat9' x:num='" + kcZaklad + "'>" + Format.NumberToString(kc_zaklad, "L20;D6;T0;Z1") + "</td>\r\n");
                exportText.Append("  <td colspan='" + Convert.ToString(pO - 7) + "'>&nbsp;</td>\r\n</tr>\r\n");
            }

            exportText.Append("</table>\r\n");
            exportText.Append("</body>\r\n");

            // Creates the file, then writes the whole text in code page 1250.
            IOTunnel.File.Create(fileName);
            IOTunnel.File.Write(fileName, Encoding.GetEncoding(1250), exportText.ToString());
        }

        /// <summary>
        /// Returns the rate for one currency unit from the newest lcs.kurzovy_listek row (highest
        /// datum_listku) of the given rate type and currency: kurz 2500 with pocet_meny 100 gives
        /// 25. With an empty currency code or no matching row it returns 1.
        /// </summary>
        private decimal _GetKurz(string kodMeny, string kodKurzu)
        {
            int pocet_meny = 1;
            decimal kurz = 1;
            if (!string.IsNullOrEmpty(kodMeny))
            {
                string sql = "select top 1 datum_listku, pocet_meny, kurz from lcs.kurzovy_listek where kod_kurzu = " + Format.ToSql(kodKurzu) + " and kod_meny=" + Format.ToSql(kodMeny);

                sql += " order by datum_listku desc";
                Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
                int count = ds.Retrieve();
                if (ds.RowCount() == 1)
                {
                    pocet_meny = ds.GetItemInt32(0, "pocet_meny", 1);
                    kurz = ds.GetItemDecimal(0, "kurz", 1);
                }
            }
            return kurz / (decimal)pocet_meny;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Prekonvertuje text vcetne plne vet a zalomeni radku na format pouzitelny v xhtml  
        /// </summary>
        public static string htmlize(string s)
        {
            // Null or empty input yields an empty string. & is replaced first so the entities
            // added afterwards are not escaped twice; "a<b" becomes "a&lt;b". Only CRLF pairs
            // become line breaks; a lone LF stays as it is.
            if (string.IsNullOrEmpty(s)) s = string.Empty;
            s = s.Replace("&", "&amp;");
            s = s.Replace("\"", "&quot;");
            s = s.Replace("'", "&#039;");
            s = s.Replace("<", "&lt;");
            s = s.Replace(">", "&gt;");
            s = s.Replace(lf, nl);

            return s;
        }
        #endregion
    }
}
