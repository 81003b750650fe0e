/*
 * Regenerates the routing operations of the selected production orders. Init sets up progress per
 * record and, for a single record on the client whose operations already exist, asks whether to
 * overwrite. That answer, or the stored force value, decides whether _CheckExistPolozky only
 * informs or reports an error. GenerujPostup then handles each order in its own transaction. It
 * checks the order state and existing routing, deletes the operations after the last started one,
 * and creates new operations for each stage and each workplace whose filter accepts the stage.
 */
using System;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.Synebex
{
  public class GenerujPostupCwl : NrsCowley
  {
    private bool _Force;

    #region overrides

    protected override void Init(InitEventArgs e)
    {
      Progress.Init(0, RecordNumbers.Count);

      // _Force is true when user data holds no value, so existing routings are overwritten unless
      // the value says otherwise.
      _Force = UserData.GetBoolean("force", true);

      if (RecordNumbers.Count == 1 && IsClient)
      {
        if (ExistsOperace(RecordNumbers[0]))
        {
          // Button 0 confirms overwriting; button 1 stops the function before any order is
          // processed.
          int btn = ModalWindows.YesNo(0, "Postup již existuje. Přegenerovat?");
          switch (btn)
          {
            case 0:
              _Force = true;
              break;
            case 1:
              Message.StopProcess();
              break;
          }
        }
      }
    }

    #endregion overrides

    #region public methods

    public void GenerujPostup()
    {
      ZakazkyInst zakInst = (ZakazkyInst)NrsInstance.GetInstance(ClassNumber);

      foreach (int zakazkaCislo in RecordNumbers)
      { // Pro kazdou vybranou zakazku se vygeneruji Operace Postupu
        try
        {
          // Each order gets its own transaction, so orders already completed keep their work when
          // a later one fails.
          DbTransaction.Current.Begin();

          // kontrola stavu
          ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.NaPrijmu, StavZakazky.VeVyrobe }, zakazkaCislo);

          // retrieve zakazky
          zakInst.Retrieve(zakazkaCislo);

          _CheckExistPolozky(zakInst);

          _GenerujPostup(zakInst);

          zakInst.Update();
          DbTransaction.Current.SetComplete();
        }
        catch (NrsException)
        {
          // An NrsException only skips this order when the transaction is not nested; inside an
          // outer transaction it is rethrown. Other exception types are not caught here and end
          // the loop.
          if (DbTransaction.Current.IsNested) throw;
        }
        finally
        {
          // Progress advances and the transaction ends for every order, failed or not, so the
          // total matches the count set in Init.
          Progress.DoProgressRelative(1);
          DbTransaction.Current.End();
        }
      }
    }

    #endregion public methods

    #region private methods
    private void _CheckExistPolozky(INrsInstance zakazkaInst)
    {
      if (ExistsOperace(zakazkaInst.RecordNumber))
      {
        if (_Force)
          Message.InfoWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber,
            "K zakázce již postup existuje. Bude přepsán.");
        else
          Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber,
            "K zakázce již postup existuje.");
      }
    }

    private void _GenerujPostup(INrsInstance zakazkaInst)
    {
      #region Smazat vsechny etapy nad poslednim zahajenym pracovistem
      // Both stay 0 when no operation of the order was started, so the deletion and regeneration
      // below cover every stage.
      int poradi_operace = 0;
      int poradi_etapy = 0;
      // poradi, do ktereho se data mazat nebudou
      string sql = "select top 1 p.poradi poradi_operace, ps.poradi poradi_etapy from lcs.operace_postupu op join lcs.pracoviste p on p.cislo_subjektu = op.operace join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa where op.zahajil is not null and op.zakazka = " + Format.ToSql(zakazkaInst.RecordNumber) + " order by poradi_etapy desc, poradi_operace desc"; 
      // At most one row comes back: the started operation with the highest stage order and, within
      // that stage, the highest workplace order.
      Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
      if (ds.Retrieve() == 1)
      {
        poradi_operace = ds.GetItemInt32(0, "poradi_operace", 0);
        poradi_etapy = ds.GetItemInt32(0, "poradi_etapy", 0);
      }

      // zjistim cisla, ktera se budou mazat
      sql = "select op.cislo_nonsubjektu from lcs.operace_postupu op join lcs.pracoviste p on p.cislo_subjektu = op.operace join lcs.etapa_zakazky ez on ez.cislo_nonsubjektu = op.etapa join lcs.planovaci_skupina_22 ps on ps.cislo_subjektu = ez.vyrobni_etapa where op.zakazka = " + Format.ToSql(zakazkaInst.RecordNumber) + " and (ps.poradi > " + Format.ToSql(poradi_etapy) + " or ps.poradi = " + Format.ToSql(poradi_etapy) + " and p.poradi > " + Format.ToSql(poradi_operace) + ")";
      // Deletes operations strictly after that point, where the stage order is greater, or the
      // stage is the same and the workplace order greater. With the last start at stage 3,
      // workplace 20, this deletes stage 3 workplace 30 and all of stage 4 but keeps stage 3
      // workplace 20.
      Datastore ds2 = VD.VD.SqlSelect_CreateDatastore(sql);
      ds2.Retrieve();
      for (int i = 0; i < ds2.RowCount(); i++)
        NrsInstance.Delete(22296, ds2.GetItemInt32(i, "cislo_nonsubjektu"));
      #endregion

      // Vygeneruji operace podle postupu zakazky
      OperacePostupuInst opoInst = (OperacePostupuInst)NrsInstance.GetInstance(22296, 22224);

      // smycka podle techologickych postupu v zakazce
      sql = "select ez.cislo_nonsubjektu etapa_zakazky, ez.vyrobni_etapa, ps.poradi " +
        "from lcs.etapa_zakazky ez " +
           "join lcs.planovaci_skupina_22 ps on ez.vyrobni_etapa = ps.cislo_subjektu " +
           "where ez.zakazka =" + Format.ToSql(zakazkaInst.RecordNumber) +
           " and ps.poradi >= " + Format.ToSql(poradi_etapy).ToString() + " " +
           "order by ps.poradi";

      // Stages are reread from the last started stage onward, that stage included, so its
      // remaining workplaces can be recreated.
      Datastore ds1 = VD.VD.SqlSelect_CreateDatastore(sql);
      int countOfRows = ds1.Retrieve();

      // Raised when the order has no stage at or after the last started one.
      if (countOfRows == 0)
        Message.ErrorWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber,
          "Zakázka nemá definovány žádné výrobní etapy.");

      for (int ix = 0; ix < countOfRows; ix++)
      {
        int vyrobniEtapa = ds1.GetItemInt32(ix, "vyrobni_etapa");
        int etapaZakazky = ds1.GetItemInt32(ix, "etapa_zakazky");
        int planovaciSkupina = ds1.GetItemInt32(ix, "poradi");

        // url technologickeho pracoviste
        sql = "select p.cislo_subjektu operace, p.filtr from lcs.pracoviste p where p.aktivni = 'A' and p.skupina = " + Format.ToSql(vyrobniEtapa) + " and p.poradi + " + Format.ToSql(planovaciSkupina * 1000) + " > " + Format.ToSql(poradi_operace + poradi_etapy * 1000) + " order by p.poradi";

        // Workplaces are compared on the key stage*1000 + workplace order. With the last start at
        // stage 3, workplace 20 (3020), workplace 25 of stage 3 gives 3025 and is created,
        // workplace 20 gives 3020 and is skipped, and workplace 5 of stage 4 gives 4005 and is
        // created. The ordering holds only while workplace orders stay below 1000.
        Datastore ds6pracow = VD.VD.SqlSelect_CreateDatastore(sql);
        int countOfRows6pracow = ds6pracow.Retrieve();
        bool nove_pracoviste = true;
        for (int ix2 = 0; ix2 < countOfRows6pracow; ix2++)
        {
          int operace = ds6pracow.GetItemInt32(ix2, "operace");
          int filtr = ds6pracow.GetItemInt32(ix2, "filtr", 0);
          // A workplace yields an operation only when its filter, if it has one, accepts this
          // order stage.
          if (_HasCreate(etapaZakazky, filtr))
          {
            nove_pracoviste = false;
            opoInst.Reset();
            opoInst.DataContainer.SetRelation(opoInst.Master, 0, "etapa", etapaZakazky);
            opoInst.DataContainer.SetRelation(opoInst.Master, 0, "operace", operace);
            // N marks the operation as generated and overrides the A that ResetAfter in
            // OperacePostupuInst puts on new records.
            opoInst.DataContainer.SetItem(opoInst.Master,0,"rucni_modifikace","N");
            opoInst.Update();
          }
        }
        // Raised when no workplace of the stage produced an operation, which includes a stage with
        // no matching active workplace.
        if (nove_pracoviste)
          Message.WarningWithContext(zakazkaInst.ClassNumber, zakazkaInst.FolderNumber, zakazkaInst.RecordNumber, 
            "Pro etapu %0 se nevygenerovala žádná nová operace.", SqlSelect.GetName(vyrobniEtapa));
      }
    }


    private bool _HasCreate(int etapa, int filter)
    {
      bool hasCreate=false;
          string countSql = "SELECT top 1 lcs.etapa_zakazky.cislo_nonsubjektu " +
                 "FROM lcs.etapa_zakazky " +
                 "WHERE lcs.etapa_zakazky.cislo_nonsubjektu = " + Format.ToSql(etapa);

          // With filter 0 the result only tells whether the stage row exists. Otherwise the filter
          // is merged into the select, so the row is found only if the filter accepts it.
          if (filter > 0)
          {
            BigFilter bf = new BigFilter(filter);
            SqlParser.ApplyFiltersToSelect(ref countSql, 22295, 22222, new BigFilter[] { bf });
          }

          hasCreate = SqlSelect.GetInt32(countSql) > 0;
      return hasCreate;
    }

    #endregion private methods

    #region public static query method

    /// <summary>
    /// Used by Init to decide whether to ask about overwriting and by _CheckExistPolozky; true as
    /// soon as the order has any operation.
    /// </summary>
    public static bool ExistsOperace(int zakazka)
    {
      string sql = "select top 1 op.cislo_nonsubjektu from lcs.operace_postupu op where op.zakazka = " + Format.ToSql(zakazka);
      bool res = SqlSelect.GetInt32(sql) > 0;
      return res;
    }

    #endregion public static query method

  }
}
