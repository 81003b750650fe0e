using Noris.LCS.Base.WorkClasses;
using Noris.Srv;
using Noris.Cyvelin.VD;
using System;
using System.Collections.Generic;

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
      foreach (int recordNumber in (List<int>)RecordNumbers)
      {
        try
        {
          DbTransaction.Current.Begin();
          using (ProduktInst produkt = (ProduktInst)NrsInstance.GetInstance(ProduktInst.CisloTridy))
          {
            produkt.Retrieve(recordNumber);
            int attributeInt32 = produkt.Master.GetItemInt32(0, "parametry_stroje", 0);
            if (attributeInt32 > 0)
            {
              string sql = "select ps.orez, ps.orez_vlevo, ps.orez_vpravo, ps.orez_nahore, ps.orez_dole\r\nfrom lcs.parametry_stroje_22 ps where ps.cislo_nonsubjektu = " + Format.ToSql(attributeInt32);
              Datastore ds = VD.VD.SqlSelect_RetrieveDatastore(sql);
              string itemString = ds.GetItemString(0, "orez", "");
              if (itemString.ToUpper() == "BOX" || itemString.ToUpper() == "AUTOFIT" || itemString.ToUpper() == "MONTAZ")
              {
                for (int index = 1; index <= 10; ++index)
                {
                  int attributeInt321 = produkt.Master.GetItemInt32(0, "separace_" + index.ToString(), 0);
                  if (attributeInt321 != 0)
                  {
                    using (INrsInstance instance = NrsInstance.GetInstance(SeparaceInst.CisloTridy))
                    {
                      instance.Retrieve(attributeInt321);
                      instance.Master.SetItem<string>(0, "orez", itemString);
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_vlevo", (object) ds.GetItem<Decimal?>(0, "orez_vlevo"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_vpravo", (object) ds.GetItem<Decimal?>(0, "orez_vpravo"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_nahore", (object) ds.GetItem<Decimal?>(0, "orez_nahore"));
                      instance.DataContainer.SetItem(instance.Master, 0, "orez_dole", (object) ds.GetItem<Decimal?>(0, "orez_dole"));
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
