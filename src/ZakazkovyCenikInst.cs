/*
 * Validates and fills price list rows while they are edited. Lookups for podminka are limited to
 * filters of class 22018. Lookups for polozka are limited to active items not yet priced for the
 * row's customer. Choosing an item copies its unit, reference and name; choosing a customer copies
 * its currency; clearing either empties those fields. datum_nove_ceny accepts only future dates,
 * and clearing it also clears both new prices.
 */
using ASOL.PlatformTools;
using Noris.Clients;
using Noris.Clients.Graphic;
using Noris.Clients.Layout.LcsForm;
using Noris.Clients.Win.Components.AsolDataGrid;
using Noris.Cyvelin.Clients.Win.Plugins;
using Noris.LCS.Base;
using Noris.LCS.Base.Managers;
using Noris.LCS.Base.WinControls;
using Noris.LCS.Clients.Plugins;
using Noris.Srv;
using static Noris.UI.DataForm;
using Noris.Srv.Client;
using Noris.Clients.Win.Components;
using Noris.Srv.Reporting;
using Noris.Clients.Search;
using Noris.Schedule;
using System;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using Noris.LCS.Base.Macros;

namespace Noris.Cyvelin.Synebex
{
  internal class ZakazkovyCenikInst : NrsInstance
  {
    #region Virtual methods

    protected override void RelationFill(RelationFillEventArgs e)
    {
      //// Implementace události fillrelation

      switch (e.RelationData.RelationColumnName)
      {
        case "podminka":
          e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.filters.cislo_tridy", "=", "22018");
          break;

        case "polozka":
          int Zak = Master.GetItemInt32(0, "zakaznik", 0);
          if (Zak > 0)
          {
            // The subquery is correlated to lcs.polozky_hlavicka in the outer browse query. It
            // hides any item that already has a row in zakazkovy_cenik_hlavicka_22 for this
            // customer. With no customer (0), every active item is offered.
            string sub = "not exists " +
              " (SELECT * FROM lcs.zakazkovy_cenik_hlavicka_22 pp " +
              " WHERE pp.zakaznik =" + Format.ToSql(Zak) +
              " and pp.polozka =lcs.polozky_hlavicka.cislo_subjektu )";
            e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.polozky_hlavicka.cislo_subjektu", sub);
          }
          e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.polozky_hlavicka.stav", "=", "A");

          break;
      }
    }

    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      //// Implementace akce po provedení zmìny subjektu pro vazbovaný atribut

      switch (e.RelationData.RelationColumnName)
      {
        case "polozka":
          //Jednotka
          if (e.InsertMode)
          {
            if (e.ActualDs.Columns.Contains("jednotka"))
              e.ActualDs.SetItem(e.ActualRow, "jednotka",SqlSelect.GetAttributeString(22016, e.NewValue, "jednotka", false));

        
            //Reference a název
            string reference, nazev;
            SqlSelect.GetRefName(e.NewValue, 22016, out reference, out nazev);
            e.ActualDs.SetItem(e.ActualRow, "reference_subjektu", reference);
            e.ActualDs.SetItem(e.ActualRow, "nazev_subjektu", nazev);

          }
          else
          {
            if (e.ActualDs.Columns.Contains("jednotka"))
              e.ActualDs.SetNull(e.ActualRow, "jednotka");

          
            e.ActualDs.SetNull(e.ActualRow, "reference_subjektu");
            e.ActualDs.SetNull(e.ActualRow, "nazev_subjektu");
          }

          break;

        case "zakaznik":
          //Mìna
          if (e.InsertMode)
          {            
            if (e.ActualDs.Columns.Contains("kod_meny"))
            {
              // The currency comes from the customer through
              // Cyvelin.Srv.Globals.GetKodMenyZakaznika and is written only where kod_meny exists.
              e.ActualDs.SetItem(e.ActualRow, "kod_meny", Cyvelin.Srv.Globals.GetKodMenyZakaznika(e.NewValue));
            }
          }
          else
          { 
            if (e.ActualDs.Columns.Contains("kod_meny"))
              e.ActualDs.SetNull(e.ActualRow, "kod_meny");
          }
          break;

      }
    }

    protected override void RelationChangedBefore(RelationChangedEventArgs e)
    {
      //// Implementace akci po nastavení vztahu psaného pøes item – pøed zmìnou DS

      switch (e.RelationData.RelationColumnName)
      {
        case "podminka":
          if (e.InsertMode)
          {
            // Find searches the rows already in the data set for the same filter and returns the
            // index of a match. The error names that row's cislo_radky, so each filter stays bound
            // to one row.
            int iRow = e.ActualDs.Find("podminka=" + e.NewValue.ToString());
            if (iRow >= 0)
            {
              Message.Error("Filtr je již navázán na řádku s číslem pořadí %0", e.ActualDs.GetItemInt32(iRow, "cislo_radky", 0));
            }
          }
          break;
      }
    }

    protected override void ItemChangedBefore(ItemChangedEventArgs e)
    {
      //// Implementace události pøed zmìnou hodnoty v DS

      switch (e.ActualItem)
      {
        case "datum_nove_ceny":
          if (e.NewDbValue != System.DBNull.Value)
          {
            // The new date must be strictly later than today's date. Today itself gives Compare 0
            // and is rejected.
            if (!(DateTime.Compare(Convert.ToDateTime(e.NewDbValue).Date, Noris.LCS.Base.Globals.GetDate().Date) > 0))
              Message.Error("Nelze zadat prošlé datum");
          }
          else
          {
            // The warning appears only in interactive use. The prices themselves are cleared in
            // ItemChangedAfter once the null is stored.
            if (Interactive)
            {
              Message.Warning("Budou smazány atributy Nová cena měrná a Nová cena kusová");
            }
          }
          break;
      }
    }

    protected override void ItemChangedAfter(ItemChangedEventArgs e)
    {
      //// Implementace události po zmìnì hodnoty v DS

      switch (e.ActualItem)
      {
        case "datum_nove_ceny":
          if (e.NewDbValue == System.DBNull.Value)
          {
            e.ActualDs.SetNull(e.ActualRow, "nova_cena_kusova");
            e.ActualDs.SetNull(e.ActualRow, "nova_cena_merna");
          }

          break;
      }
    }

    #endregion Virtual methods

    #region Public properties

    static public int CisloTridy = 22301;

    #endregion Public properties
  }
}
