/*
 * Copies the trim settings of a product's machine parameters onto that product's separations, for
 * every selected record. For each product it reads the number of the linked parametry_stroje_22
 * row. If that row's orez value, upper-cased, is BOX, AUTOFIT or MONTAZ, it writes orez and the
 * four margins onto each non-zero separace_1 to separace_10 record and saves it. Init sizes the
 * progress bar to the record count, and the loop then advances it once per record, whether or not
 * that record succeeds.
 */
using Noris.LCS.Base.WorkClasses;
using Noris.Srv;
using Noris.Cyvelin.VD;
using System;

namespace Noris.Cyvelin.Synebex
{
  public class AplikovatOrezCwl : NrsCowley
  {
    protected override void Init(NrsCowley.InitEventArgs e)
    {
      Progress.Init(0, RecordNumbers.Count);
    }

    public void AplikovatOrez()
    {
      foreach (int recordNumber in RecordNumbers)
      {
        try
        {
          // Each product gets its own transaction. SetComplete is reached only when nothing was
          // thrown, so the End in finally closes this record's work alone.
          DbTransaction.Current.Begin();
          using (ProduktInst produkt = (ProduktInst)NrsInstance.GetInstance(ProduktInst.CisloTridy))
          {
            produkt.Retrieve(recordNumber);
            int parametryStroje = produkt.Master.GetItemInt32(0, "parametry_stroje", 0);
            // Zero means no machine parameters are linked. The product is then left unchanged, and
            // its transaction still completes.
            if (parametryStroje > 0)
            {
              string sql = "select ps.orez, ps.orez_vlevo, ps.orez_vpravo, ps.orez_nahore, ps.orez_dole\r\nfrom lcs.parametry_stroje_22 ps where ps.cislo_nonsubjektu = " + Format.ToSql(parametryStroje);
              Datastore ds = VD.VD.SqlSelect_RetrieveDatastore(sql);
              // Only row 0 of the result is read. A missing value becomes "", which matches none
              // of the three accepted values.
              string orez = ds.GetItemString(0, "orez", "");
              if (orez.ToUpper() == "BOX" || orez.ToUpper() == "AUTOFIT" || orez.ToUpper() == "MONTAZ")
              {
                // Fixed slots separace_1 to separace_10. For example, a product with separace_3 =
                // 0 skips that slot and continues with separace_4.
                for (int index = 1; index <= 10; ++index)
                {
                  int separace = produkt.Master.GetItemInt32(0, "separace_" + index.ToString(), 0);
                  if (separace != 0)
                  {
                    using (INrsInstance instance = NrsInstance.GetInstance(SeparaceInst.CisloTridy))
                    {
                      instance.Retrieve(separace);
                      instance.Master.SetItem<string>(0, "orez", orez);
                      // The margins are read as nullable decimals, so a null margin on the machine
                      // row is written as null.
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_vlevo", ds.GetItem<Decimal?>(0, "orez_vlevo"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_vpravo", ds.GetItem<Decimal?>(0, "orez_vpravo"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_nahore", ds.GetItem<Decimal?>(0, "orez_nahore"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_dole", ds.GetItem<Decimal?>(0, "orez_dole"));
                      instance.Update();
                    }
                  }
                }
              }
            }
          }
          DbTransaction.Current.SetComplete();
        }
        catch (NrsException ex)
        {
          // Inside a nested transaction the exception is passed to the caller. At top level it
          // ends only this record, and the loop moves to the next one.
          if (DbTransaction.Current.IsNested)
            throw;
        }
        finally
        {
          Progress.DoProgressRelative(1);
          DbTransaction.Current.End();
        }
      }
    }
  }
}
