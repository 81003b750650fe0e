/*
 * Customer record handler that sets defaults, validates entries and derives dependent values as
 * the record is edited. New records start with four flags off. Choosing an organization is refused
 * when another customer already holds it; otherwise the DTP name is filled from the organization's
 * name. Choosing a PDF template copies its name into a sibling column. Item edits keep the
 * print-table format consistent and restrict the DTP name, and the template pickers are filtered
 * by class and type.
 */
using Noris.LCS.Base.Managers;
using Noris.LCS.Base.WorkTypes;
using System;
using System.Linq;
using Noris.Srv;
using System.Text.RegularExpressions;
using H = Noris.LCS.Base.WorkTypes.HelpParams;

namespace Noris.Cyvelin.Synebex
{
    public class ZakaznikInst : NrsInstance
    {
        public const int CisloTridy = 22031;


        // 30.10.2017 - výchozí hodnota dobropisovat_slevy
        protected override void ResetAfter(ResetEventArgs e)
        {
            // Every flag starts at "N", so DTP must be switched on explicitly, and that change
            // passes through the name check in ItemChangedBefore.
            Master.SetItem(0, "dobropisovat_slevy", "N");
            Master.SetItem(0, "archivace", "N");
            Master.SetItem(0, "avizovat_dopravu", "N");
            Master.SetItem(0, "dtp", "N");
        }


        protected override void RelationChangedBefore(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "organizace":
                    // The query excludes this record's own number, so only a different customer
                    // holding the same organization counts as a duplicate.
                    if (e.InsertMode)
                    {
                        string sql = "select top 1 cislo_nonsubjektu from lcs.zakaznik where organizace = " + Format.ToSql(e.NewValue) +
                            " and cislo_nonsubjektu <> " + Format.ToSql(this.RecordNumber);
                        // A match returns a number above zero and raises the error; with no match,
                        // the default 0 lets the change through.
                        if (SqlSelect.GetInt32(sql, 0) > 0)
                            Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatSynebex000008");
                    }
                    break;
            }
        }

        // 16.11.2017 - název souboru faktury nebo dodacího listu v NP (v souboru PDF)
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "organizace":
                    if (e.InsertMode)
                        Master.SetItem(0, "nazev_dtp", this._GetShortName(SqlSelect.GetName(e.NewValue)));
                    break;
                case "pdf_faktura_vydana":
                case "pdf_dodaci_list":
                    if (e.InsertMode)
                        Master.SetItem(0, e.RelationData.RelationColumnName + "_nazev",
                            SqlSelect.GetName(e.NewValue, 20));
                    break;
            }
        }


        // 16.11.2017 - pokud tiskova_tabulka=A -> formát tabulky A4
        // jinak odstranit formát a pocet kusů
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "tiskova_tabulka":
                    // Only "A" sets the A4 format; any other value clears both the format and the
                    // count.
                    if (e.NewValue == "A")
                    {
                        Master.SetItem(0, "tiskova_tabulka_format", "A4");
                    }
                    else
                    {
                        Master.SetNull(0, "tiskova_tabulka_format");
                        Master.SetNull(0, "tiskova_tabulka_pocet");
                    }
                    break;
            }
        }


        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "dtp":
                    // Enabling DTP requires a DTP name to be filled in first.
                    if (e.NewValue == "A")
                    {
                        string name = Master.GetItemString(0, "nazev_dtp", "");
                        if (string.IsNullOrEmpty(name))
                            Message.Error("Zákazník nemá vyplněn název DTP.");
                    }
                    break;
                case "nazev_dtp":
                    // The pattern uses *, so an empty name passes, while lowercase letters, spaces
                    // and diacritics fail.
                    if (!Regex.IsMatch(e.NewValue, @"^[A-Z0-9_]*$"))
                        Message.Error("Název DTP může obsahovat pouze velká písmena, číslice a podtržítko.");
                    break;
            }
        }


        // 27.04.2016 - filtr pro šablony přílohy Fa/DL
        // 06.04.2018 - filtr nastavení pdf faktury + vyfiltrování podle typu F
        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                // Both attachment columns share one filter: templates of class 22017 with type F.
                case "priloha_dodacich_listu":
                case "priloha_faktur_vydanych":
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", 22017);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    break;
                // Each PDF column narrows the list to its own template class and keeps the type F
                // condition.
                case "pdf_dodaci_list":
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", 22397/*TDodacily*/);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    break;
                case "pdf_faktura_vydana":
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", 65);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    break;
            }
        }


        /// <summary>
        ///     Převedení názvu na název DTP: mezery nahrazeny podtržítkem,
        ///     velká písmena a úprava pomocí cString.CutCSWin.
        /// </summary>
        /// <param name="name">Hodnota atributu nazev</param>
        /// <returns>Upravený název DTP</returns>
        private string _GetShortName(string name)
        {
            // Trim runs before the replace so that outer spaces do not become underscores, and
            // ToUpper then matches the uppercase rule checked for nazev_dtp.
            string retVal = name.Trim();
            retVal = retVal.Replace(' ', '_');
            retVal = retVal.ToUpper();
            return cString.CutCSWin(retVal);
        }
    }
}
