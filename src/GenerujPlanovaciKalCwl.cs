/*
 * Generates one calendar year of day records for the single selected planning calendar. The dialog
 * overrides check the year and shift times and fill the pick lists. generuj then writes one row
 * per date inside one transaction, and it refuses a year that already has rows. Weekdays get code
 * P and the times of shift 1 or 2, chosen by week number and the selected starting shift. Weekends
 * get N, and each day is flagged when it falls on a Czech public holiday.
 */
using System;
using Noris.LCS.Base;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using static Noris.UI.DataForm;

namespace Noris.Cyvelin.Synebex
{
  class GenerujPlanovaciKalCwl : NrsCowley
	{
    #region GUI override
    protected override void Init(InitEventArgs e)
    {
      // Generation reads only RecordNumbers[0], so any selection other than exactly one record is
      // rejected up front.
      if (RecordNumbers.Count != 1) Message.Error("Generování kalendáře lze spustit nad právě jední záznamem!");
    }

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      int rok = Params.GetItemInt32(0, "rok", 0);
      if (rok == 0) Message.Error("Není zadán rok!");

      DateTime dtm_od = Params.GetItemDateTime(0, "smena1_od", DateTime.MinValue);
      if (dtm_od == DateTime.MinValue) Message.Error("Není vyplněn začátek 1. směny.");
      dtm_od = Params.GetItemDateTime(0, "smena1_do", DateTime.MinValue);
      if (dtm_od == DateTime.MinValue) Message.Error("Není vyplněn konec 1. směny.");

      // Shift 2 times are required only in two-shift mode; an empty shift count falls back to 1
      // and skips this block.
      if (Params.GetItemInt32(0, "pocet_smen", 1) == 2)
      { // dvousměnný provoz
        dtm_od = Params.GetItemDateTime(0, "smena2_od", DateTime.MinValue);
        if (dtm_od == DateTime.MinValue) Message.Error("Není vyplněn začátek 2. směny.");
        dtm_od = Params.GetItemDateTime(0, "smena2_do", DateTime.MinValue);
        if (dtm_od == DateTime.MinValue) Message.Error("Není vyplněn konec 2. směny.");
      }
    }

    protected override void SetParams(SetParamsEventArgs e)
    {
      Params.SetItem(0, "pocet_smen", 1);
      Params.SetItem(0, "rok", Noris.LCS.Base.Globals.GetDate().Year + 1);
      Params.SetItem(0, "prvni_tyden", 1);
    }

    protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
    {
      switch (e.ActualItem)
      {
        case "rok":
          // Offers the current year and the next 60 years, 61 entries in all, for example 2030
          // through 2090 when the current year is 2030.
          int year = Noris.LCS.Base.Globals.GetDate().Year;
          int last_year = year + 60;
          do
          {
            e.CodeTable.AddCodeTableItem(year, year.ToString(), true);
            year++;
          } while (year <= last_year);
          break;
        case "pocet_smen":
          e.CodeTable.AddCodeTableItem(1, "1", true);
          e.CodeTable.AddCodeTableItem(2, "2", true);
          break;
        case "prvni_tyden":
          e.CodeTable.AddCodeTableItem(1, "1.směna", true);
          e.CodeTable.AddCodeTableItem(2, "2.směna", true);
          break;
      }

      base.FormCodeTable(dataForm, e);
    }

    #endregion GUI override

    #region public
    public void generuj()
    {
      PlanovaciKalInst kalInst = (PlanovaciKalInst)NrsInstance.GetInstance(ClassNumber, FolderNumber);
      CeatpdInst denInst = (CeatpdInst)NrsInstance.GetInstance(22036, 22035);

      int ktery_generuji;
      int poradi = 1;

      kalInst.Retrieve(RecordNumbers[0]);

      // ktery den generuji 
      ktery_generuji = Params.GetItemInt32(0, "rok", 0);
      if (ktery_generuji < 1900 || ktery_generuji > 2078) Message.Error("Kalendář lze generovat jen pro roky 1900-2078");

      string sql;
      int pocet;
      DbTransaction.Current.Begin();
      try
      {
        #region checky
        sql = "SELECT count(*) FROM lcs.ceatpd "
              + " WHERE kalendar=" + Format.ToSql(RecordNumbers[0])
              + " AND rok=" + Format.ToSql(ktery_generuji);
        pocet = SqlSelect.GetInt32(sql);
        // A calendar and year pair can be generated only once; any existing day row for it stops
        // the run before anything is written.
        if (pocet > 0) Message.Error("Kalendář pro rok %0 byl již jednou vygenerován!", ktery_generuji);

        // je potreba zjistit jestli první den roku je pondeli, pokud ne je potreba zvedni o jeden
        DateTime PrvniDen = new DateTime(ktery_generuji, 1, 1);
        // poradi counts weeks and rises on each Monday. Starting at 1 makes the partial week
        // before the first Monday week 1. If 1 January is itself a Monday, starting at 0 lets that
        // Monday raise it to 1, so week 1 still begins on that day.
        if (PrvniDen.DayOfWeek == DayOfWeek.Monday) poradi = 0;

        int pocet_smen = Params.GetItemInt32(0, "pocet_smen", 1);
        int prvni_tyden = Params.GetItemInt32(0, "prvni_tyden", 1);

        DateTimeArray svatky = Noris.Cyvelin.Srv.Globals.SvatkyCZ(ktery_generuji);
        #endregion


        // Runs one pass per date until the year changes, so 365 or 366 rows; Reset clears denInst
        // before each day so no value carries over.
        while (PrvniDen.Year == ktery_generuji)
        {
          denInst.Reset();
          denInst.Master.SetItem(0, "kalendar", RecordNumbers[0]);
          denInst.Master.SetItem(0, "rok", PrvniDen.Year);
          denInst.Master.SetItem(0, "mesic", PrvniDen.Month);
          denInst.Master.SetItem(0, "den", PrvniDen.Day);
          int den_v_tydnu = (int)PrvniDen.DayOfWeek; // 0=neděle, 1=pondělí, ..., 6=sobota 
          denInst.Master.SetItem(0, "den_v_tydnu", den_v_tydnu + 1);   //1=neděle, 2=pondělí, ..., 7=sobota 
          switch (PrvniDen.DayOfWeek)
          {
            case System.DayOfWeek.Monday:
            case System.DayOfWeek.Tuesday:
            case System.DayOfWeek.Wednesday:
            case System.DayOfWeek.Thursday:
            case System.DayOfWeek.Friday:
              denInst.Master.SetItem(0, "kod", "P");  //pracovni
              if (PrvniDen.DayOfWeek == DayOfWeek.Monday)
              {
                poradi++;
              }
              // With one shift the remainder is always 0, so shift 1 is used. With two shifts it
              // alternates weekly: prvni_tyden 1 gives week 1 (1+1)%2 = 0, shift 1, and week 2
              // (2+1)%2 = 1, shift 2; prvni_tyden 2 swaps them.
              int smena = (poradi + prvni_tyden) % pocet_smen;
              denInst.Master.SetItem(0, "od", Params.GetItemDateTime(0, (smena == 0 ? "smena1_od" : "smena2_od")));
              denInst.Master.SetItem(0, "do", Params.GetItemDateTime(0, (smena == 0 ? "smena1_do" : "smena2_do")));
              break;
            case System.DayOfWeek.Saturday:
            case System.DayOfWeek.Sunday:
              denInst.Master.SetItem(0, "kod", "N");  //nepracovni
              break;
          }
          // The holiday flag is set apart from kod, so a weekday holiday keeps kod P and its shift
          // times with svatek A.
          denInst.Master.SetItem(0, "svatek", svatky.Contains(PrvniDen) ? "A" : "N");

          denInst.Update();
          PrvniDen = PrvniDen.AddDays(1);
        }
        // The transaction is marked complete only after every day was updated; End in finally runs
        // either way.
        DbTransaction.Current.SetComplete();
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }
    #endregion public
  }
}
