/*
 * Builds one internal accounting document from the selected saldo records. Init asks for a target
 * folder of class 33. The main method then reads the saldo rows and runs the skonto update in a
 * transaction. For each saldo row it adds one side-M entry on the account with reference 568200 in
 * folder 100 and one side-D entry on the row's own account. Both entries carry the same
 * organization, amounts, pairing mark and currency. The saved document number goes to ResultSet.
 */
using Noris.LCS.Accounting;
using Noris.LCS.Base;
using Noris.LCS.Base.WorkClasses;
using static Noris.Repo.Classes;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Synebex
{
  class IDVyrovnaniSaldaCwl : NrsCowley
  {
    #region PoradacID

    /// <summary>
    /// Set by the folder selection in Init. A value of 0 or less leads to the error message.
    /// </summary>
    public int PoradacID = 0;

    #endregion

    protected override void Init(NrsCowley.InitEventArgs e)
    {
      PoradacID = ModalWindows.SelectFolderClass(33);
      if (PoradacID <= 0)
        Message.Error("Cílový pořadač musí být zadán.");
    }

    public void IDVyrovnaniSalda()
    {
      // The saldo rows are read before the transaction begins.
      Datastore dsSaldo = _GetDataSaldo();
      string selectSql = "select cislo_subjektu from lcs.subjekty where cislo_poradace = 100 and reference_subjektu = '568200'";
      // Looked up once, then used as the side-M account for every row.
      int cisloUctu = SqlSelect.GetInt32(selectSql);
      try
      {
        DbTransaction.Current.Begin();
        // The skonto update runs after Begin and before the document is filled.
        _ZmenaSkonta();
        InternalAccDocInst ia = (InternalAccDocInst)NrsInstance.GetInstance(33, PoradacID);
        // Resets the instance, which is then filled as a new document.
        ia.Reset();
        ia.Master.SetItem<DateTime>(0, "datum_pripadu", Globals.GetDate());
        // Each saldo row yields two entries, so three rows give six.
        for (int ri = 0; ri < dsSaldo.RowCount(); ri++)
        {
          int newRow = ia.NewEntry();
          ia.Entries.SetItem<int>(newRow, "cislo_organizace", dsSaldo.GetItemInt32(ri, "organizace", 0));
          ia.Entries.SetItem<Decimal>(newRow, "castka", dsSaldo.GetItemDecimal(ri, "pocetkc", Decimal.Zero));
          ia.Entries.SetItem<Decimal>(newRow, "castka_mena", dsSaldo.GetItemDecimal(ri, "pocetmeny", Decimal.Zero));
          ia.Entries.SetItem<Decimal>(newRow, "castka_celkem_mena", dsSaldo.GetItemDecimal(ri, "pocetmeny", Decimal.Zero));
          ia.Entries.SetItem<string>(newRow, "parovaci_znak", dsSaldo.GetItemString(ri, "pz", ""));
          ia.Entries.SetItem<string>(newRow, "kod_meny", dsSaldo.GetItemString(ri, "kod_meny", ""));
          ia.Entries.SetItem<int>(newRow, "cislo_ucet", cisloUctu);
          ia.Entries.SetItem<string>(newRow, "strana", "M");
          newRow = ia.NewEntry();
          ia.Entries.SetItem<int>(newRow, "cislo_organizace", dsSaldo.GetItemInt32(ri, "organizace", 0));
          ia.Entries.SetItem<Decimal>(newRow, "castka", dsSaldo.GetItemDecimal(ri, "pocetkc", Decimal.Zero));
          ia.Entries.SetItem<Decimal>(newRow, "castka_mena", dsSaldo.GetItemDecimal(ri, "pocetmeny", Decimal.Zero));
          ia.Entries.SetItem<Decimal>(newRow, "castka_celkem_mena", dsSaldo.GetItemDecimal(ri, "pocetmeny", Decimal.Zero));
          ia.Entries.SetItem<string>(newRow, "parovaci_znak", dsSaldo.GetItemString(ri, "pz", ""));
          ia.Entries.SetItem<string>(newRow, "kod_meny", dsSaldo.GetItemString(ri, "kod_meny", ""));
          // The side-D account comes from the saldo row's cislo_uctu, while side M uses the shared
          // account looked up earlier.
          ia.Entries.SetItem<string>(newRow, "cislo_ucet", dsSaldo.GetItemString(ri, "cislo_uctu", ""));
          ia.Entries.SetItem<string>(newRow, "strana", "D");

        }

       ia.Update();

        ResultSet.Add(ia.RecordNumber);

        DbTransaction.Current.SetComplete();

      }
      catch (NrsException ex)
      {
        // Inside a nested transaction the exception is passed to the caller. At top level the
        // method ends without SetComplete.
        if (DbTransaction.Current.IsNested)
          throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }

    }
    
    private void _ZmenaSkonta()
    {
      // For invoices linked by relation 1769 to a selected saldo record whose remaining amount
      // equals the saldo's pocetkc, the remaining amount moves into a negative skonto and is then
      // zeroed. Example: zbyva_uhradit 120 becomes castka_skonto -120, with zbyva_uhradit 0 and
      // typ_skonta Z. Invoices with a different remaining amount are left as they are.
      string updateSql = $"update lcs.faktura_vydana_hlavicka set castka_skonto = -1 * lcs.faktura_vydana_hlavicka.zbyva_uhradit, castka_skonto_mena = -1 * lcs.faktura_vydana_hlavicka.zbyva_uhradit_mena, zbyva_uhradit = 0, zbyva_uhradit_mena = 0, typ_skonta = 'Z' from lcs.faktura_vydana_hlavicka join lcs.vztahysubjektu v1 on v1.cislo_vztahu = 1769 and v1.cislo_vztaz_subjektu = lcs.faktura_vydana_hlavicka.cislo_subjektu join lcs.saldo t2 on t2.cislo_subjektu = v1.cislo_subjektu where t2.cislo_subjektu in  ({cString.MakeString(base.RecordNumbers, ",")}) and lcs.faktura_vydana_hlavicka.zbyva_uhradit = t2.pocetkc";
      SqlSelect.ExecuteNonQuery(updateSql); 
    }

    private Datastore _GetDataSaldo()
    {
      Datastore dsSaldo;
      // The selected record numbers are joined with commas into the IN list.
      string selectSql = $"select organizace, pocetkc, pocetmeny, pz, kod_meny, cislo_uctu from lcs.saldo where cislo_subjektu in ({cString.MakeString(base.RecordNumbers, ",")})";
      dsSaldo = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDatastore(selectSql);
      return dsSaldo;
    }
  }
}
