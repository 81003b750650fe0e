/*
 * Server logic for routing operation records. Lookups are narrowed: workplaces to the production
 * group of the chosen stage, and stages to _Zakazka. Choosing a stage on insert copies its fields
 * and assigns the next order number. Saving is blocked before a started next operation, and
 * deleting is blocked for a started or recorded operation. A delete first removes dependent
 * checklist and tracking rows, and after a save or delete the order's revenue unit is recomputed
 * from its stages. Static helpers open the checklist function and test whether all required checks
 * of an operation are confirmed.
 */
using System;
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI.Window;

namespace Noris.Cyvelin.Synebex
{
  internal class OperacePostupuInst: NrsInstance
  {
    #region fields
    /// <summary>
    /// 0 means no order is set, and the stage lookup is then left unfiltered.
    /// </summary>
    private int _Zakazka = 0;
    #endregion fields

    #region constants
    public const int CisloTridy = 22296;
    #endregion constants

    #region properties
    public int Zakazka
    {

      set { _Zakazka = value; }
      get
      {
        return _Zakazka;
      }
    }
    #endregion properties

    #region override
    protected override void ResetAfter(ResetEventArgs e)
    {
      // New records start as manually modified; the routing generator sets N after Reset for the
      // operations it creates.
      Master.SetItem(0, "rucni_modifikace", "A");
    }

    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      UI.MenuItem mi = null;
      mi = e.Menu.MenuBar[0].Find("NEW", UI.MenuItem.ItemTypes.Button);
      if (mi != null) mi.Enable = false;
    }

    protected override void RelationFill(RelationFillEventArgs e)
    {
      switch (e.RelationData.RelationColumnName)
      {
        case "operace":
          int filtr = 0;
          // Without a stage the filter value stays 0, so the workplace lookup is limited to group
          // 0 rather than left open.
          int etapa = Master.GetItemInt32(0, "etapa", 0);
          if (etapa > 0)
            filtr = SqlSelect.GetAttributeInt32(22295, etapa, "vyrobni_etapa", false, 0);
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22929, "lcs.pracoviste.skupina", "=", filtr);
          break;
        case "etapa":
          if (_Zakazka > 0)
            e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22924, "lcs.etapa_zakazky.zakazka", "=", _Zakazka);

          break;
      }
    }

    protected override void CheckBeforeUpdate(UpdateEventArgs ea)
    {
      int poradi = Master.GetItemInt32(0, "poradi", 0);
      // Accepted order numbers are 1 to 999; 0 also covers an empty value.
      if (poradi <= 0 || poradi > 999)
        Message.Error("Pořadí může nabývat pouze hodnot z rozmezí 1-999.");
    }

    protected override void CheckBeforeDelete(DeleteEventArgs e)
    {
      // Reloads the record so zahajil and the evidence check use the stored state.
      Retrieve();
      int zahajil = Master.GetItemInt32(0, "zahajil", 0);
      if (zahajil > 0)
        Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Nelze smazat zahájenou operaci postupu!");

      string sql = "select top 1 cislo_nonsubjektu from lcs.evidence where operace_postupu = " + Format.ToSql(RecordNumber);
      if (SqlSelect.GetInt32(sql) > 0)
        Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Nelze smazat operaci postupu, na kterou existuje Odvedení operace!");

    }

    protected override void DeleteBefore(DeleteEventArgs e)
    {
      Int32Array cisla;
      // Dependent checklist rows and tracking rows of this operation are deleted before the
      // operation itself.
      string sql = "select cislo_nonsubjektu from lcs.kontrolni_list_22 where operace_postupu = " + Format.ToSql(RecordNumber);
      SqlSelect.GetInt32Array(sql, out cisla);
      foreach (int cislo in cisla)
      {
        NrsInstance.Delete(22299, cislo);
      }
      sql = "select cislo_nonsubjektu from lcs.sledovani_22 where operace_postupu = " + Format.ToSql(RecordNumber);
      SqlSelect.GetInt32Array(sql, out cisla);
      foreach (int cislo in cisla)
      {
        NrsInstance.Delete(22302, cislo);
      }
      // The order number is read while the record still exists and passed to DeleteAfter through
      // UserData.
      e.UserData.Add("zakazka", Master.GetItemInt32(0, "zakazka"));
    }

    protected override void DeleteAfter(DeleteEventArgs e)
    {
      _NastavUtvarVynosu(e.UserData.GetInt32("zakazka", 0));
    }

    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      switch (e.RelationData.RelationColumnName)
      {
        case "operace":
          Reference = e.Reference;
          Name = e.Name;
          break;
        case "etapa":
          if (e.InsertMode)
          {
            // On insert, the stage's branch, production stage and order are copied, each only when
            // the current datastore has that column.
            string sql = "select expozitura, vyrobni_etapa, zakazka from  lcs.etapa_zakazky where cislo_nonsubjektu =" + Format.ToSql(e.NewValue);
            var epzDr = VD.VD.SqlSelect_RetrieveDataRow(sql);
            if (epzDr != null)
            {
              if (e.ActualDs.Columns.Contains("expozitura"))
                DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", (int)epzDr["expozitura"]);

              if (e.ActualDs.Columns.Contains("vyrobni_etapa"))
                DataContainer.SetRelation(e.ActualDs, e.ActualRow, "vyrobni_etapa", (int)epzDr["vyrobni_etapa"]);

              if (e.ActualDs.Columns.Contains("zakazka"))
                DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zakazka", (int)epzDr["zakazka"]);
            }

            // The next order number is ten above the highest in the stage: existing 10 and 20 give
            // 30, and a stage with no operations gives 10.
            int poradi = SqlSelect.GetInt32("select  isnull(MAX(poradi),0)+10  from lcs.operace_postupu where etapa =" + Format.ToSql(e.NewValue));

            e.ActualDs.SetItem(0, "poradi", poradi);

          }
          else
          {
            // A changed stage outside insert mode clears the operation, whose lookup depends on
            // the stage's group, and every field copied from the stage.
            DataContainer.SetRelation(e.ActualDs, e.ActualRow, "operace", null as int?);
            if (e.ActualDs.Columns.Contains("expozitura"))
              DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", null as int?);
            if (e.ActualDs.Columns.Contains("vyrobni_etapa"))
              DataContainer.SetRelation(e.ActualDs, e.ActualRow, "vyrobni_etapa", null as int?);
            if (e.ActualDs.Columns.Contains("zakazka"))
              DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zakazka", null as int?);
          }
          break;
      }
    }

    protected override void UpdateAfter(UpdateEventArgs ea)
    {
      int zahajil = 0;
      // Saving is refused when the operation following this one was already started; only a
      // positive number from NasledujiciOperace is checked.
      int dalsiCislo = PosliDalCwl.NasledujiciOperace(RecordNumber);
      if (dalsiCislo > 0)
      {
        zahajil = SqlSelect.GetAttributeInt32(CisloTridy, dalsiCislo, "zahajil", false, 0);
        if (zahajil > 0)
          Message.Error("Nelze uložit operaci před operací %0 jež byla zahájena", dalsiCislo);
      }
      int zakazka = Master.GetItemInt32(0, "zakazka", 0);
      _NastavUtvarVynosu(zakazka);
    }

    private void _NastavUtvarVynosu(int zakazka)
    {
      // The unit is taken from the stage with the highest order that has a unit and at least one
      // operation. The update writes only when the stored value differs, and the value is cleared
      // when no such stage exists.
      if (zakazka > 0)
      {
        // Naplni se posledni vyplnený útvar z jednotlivých etap v zakázce.
        string sql = "select top 1 utvar from lcs.etapa_zakazky ez join " +
                    "lcs.operace_postupu op on op.etapa = ez.cislo_nonsubjektu " +
                    "where ez.zakazka = " + Format.ToSql(zakazka) + " and ez.utvar is not null order by ez.poradi desc";
        int utvar = SqlSelect.GetInt32(sql);
        if (utvar > 0)
          sql = "update lcs.zakazky set utvar_vynosu = " + Format.ToSql(utvar) + " where cislo_subjektu = " + Format.ToSql(zakazka) + " and isnull(utvar_vynosu,0) <> " + Format.ToSql(utvar);
        else
          sql = "update lcs.zakazky set utvar_vynosu = null where cislo_subjektu = " + Format.ToSql(zakazka) + " and utvar_vynosu is not null";
        SqlSelect.ExecuteNonQuery(sql);
      }
    }

    protected override void RelationData(RelationDataEventArgs e)
    {
      switch (e.RelationColumnName)
      {
        case "expozitura":
          e.ClassNumber = 41;
          break;
        case "zakazka":
          e.ClassNumber = 22017;
          break;
        case "vyrobni_etapa":
          e.ClassNumber = 22269;
          break;
      }

    }


    #endregion override

    #region public methods
    public static void RunFunctionKontrolniList(int operace_postupu)
    {
      // Opens the kontrolni_list function of this class in its first folder for the one given
      // operation.
      INrsCowley cow = NrsCowley.GetCowley(CisloTridy, "kontrolni_list", Repo.Classes.GetClassFirstFolder(CisloTridy), false);
      cow.Initialize(operace_postupu, null);
      cow.RunDialog();
    }

    public static bool ProvedenyVsechnyKontroly(int operace_postupu)
    {
      // By default the controller's confirmations are included.
      return ProvedenyVsechnyKontroly(operace_postupu, true);
    }

    public static bool ProvedenyVsechnyKontroly(int operace_postupu, bool vcetneKontrolora)
    {
      int count = 0;
      Int32Array kO = KontrolniListCwl.GetKontrolyOperace(operace_postupu);
      // When the operation has no checks, count stays 0 and the result is true.
      if (kO.Count > 0)
      {
        // The select looks for a check with no Z entry that still lacks a required operator
        // confirmation (N) or, when vcetneKontrolora is set, a required controller confirmation
        // (A). A hit returns that check's number, so a positive count means a check is still open.
        string sql = "select top 1 ko.cislo_subjektu from lcs.kontrola_operace_22 ko " +
                    "join lcs.vztahysubjektu vs on vs.cislo_vztahu=22938 and vs.cislo_subjektu= ko.cislo_subjektu " +
                    "join lcs.operace_postupu op on op.operace=vs.cislo_vztaz_subjektu " +
                    "left outer join lcs.kontrolni_list_22 klk on klk.operace_postupu = op.cislo_nonsubjektu and  klk.kontrolor ='A' and klk.kontrola = ko.cislo_subjektu " +
                    "left outer join lcs.kontrolni_list_22 klo on klo.operace_postupu = op.cislo_nonsubjektu and  klo.kontrolor ='N' and klo.kontrola = ko.cislo_subjektu " +
                    "left outer join lcs.kontrolni_list_22 klz on klz.operace_postupu = op.cislo_nonsubjektu and  klz.kontrolor ='Z' and klz.kontrola = ko.cislo_subjektu " +
                    "where (klz.zamestnanec is null and (" +
                    "( ko.potvrzuje_operator = 'A' and klo.zamestnanec is null) " +
                    (vcetneKontrolora ? " or (ko.potvrzuje_kontrolor ='A' and klk.zamestnanec is null)" : "") + ")) and " +
                    " ko.cislo_subjektu in (" + Format.ToSql(kO) + ") and op.cislo_nonsubjektu =" + Format.ToSql(operace_postupu);

        count = SqlSelect.GetInt32(sql);
      }
      return count == 0;
    }


    #endregion public methods 


  }
}
