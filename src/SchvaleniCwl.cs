using Noris.LCS.Base;
using Noris.LCS.Base.WorkflowTasks;
using Noris.Repo;
using Noris.Srv;
using Noris.Srv.DataAccess;
using Noris.Srv.DataAccess.PropertyModel;
using Noris.Srv.DataAccess.PropertyModel.Attributes;
using Noris.Srv.Relations;
using System;
using System.Data.Common;
using DbTransaction = Noris.Srv.DbTransaction;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Bulk function that approves the selected records of class 22228. It sets stav to "S" and
    /// stores who approved and when.
    /// </summary>
    public class SchvaleniCwl : NrsCowley
  {
    protected override void Init(NrsCowley.InitEventArgs e)
    {
      // One progress step per record, matching the single DoProgressRelative(1) in the finally
      // block.
      this.Progress.Init(0, this.RecordNumbers.Count);
    }

    public void Schvaleni()
    {
      INrsInstance telnevexInst = NrsInstance.GetInstance(22228);
      foreach (int recordNumber in this.RecordNumbers)
      {
        try
        {
          // Each record gets its own transaction, so a failure on one record does not roll back
          // those already approved.
          DbTransaction.Current.Begin();
          telnevexInst.Retrieve(recordNumber);
          // Only records in state "P" may be approved; any other record raises an error and is
          // skipped.
          _CheckRunable(telnevexInst);
          telnevexInst.DataContainer.SetItem(telnevexInst.Master, 0, "stav", "S");
          telnevexInst.DataContainer.SetItem(telnevexInst.Master, 0, "datum_schvaleni",this.Params.GetItemDateTime(0,"datum_schvaleni"));
          telnevexInst.DataContainer.SetRelation(telnevexInst.Master, 0, "schvalil", this.Params.GetItemInt32(0, "schvalil"));
          telnevexInst.Update();
          DbTransaction.Current.SetComplete();
        }
        catch (NrsException)
        {
          // Inside an outer transaction the error is rethrown so the caller's transaction fails as
          // well. Otherwise it is swallowed and the loop moves on.
          if (DbTransaction.Current.IsNested)
            throw;
        }
        finally
        {
          this.Progress.DoProgressRelative(1);
          // End runs on both paths; SetComplete is reached only when the update succeeded.
          DbTransaction.Current.End();
        }
      }
    }

    protected override void SetParams(NrsCowley.SetParamsEventArgs e)
    {
      // The approval date defaults to today.
      this.Params.SetItem<DateTime>(0, "datum_schvaleni", Globals.GetDate());
    }

    protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
    {
      if (this.Params.IsNull(0, "datum_schvaleni"))
        Message.Error("GatSynebex000001", new object[]
        {
          Attributes.GetName(22228, "lcs.artwork.datum_schvaleni")
        });
      if (this.Params.IsNull(0, "schvalil"))
        Message.Error("GatSynebex000002", new object[]
        {
          Relations.GetName(22228, "lcs.artwork.schvalil")
        });
    }

    private void _CheckRunable(INrsInstance telnevexInst)
    {
      if (telnevexInst.Master.GetItemString(0, "stav") != "P")
      {
        string displayValue = EditStyles.GetDisplayValue("stav_aw_telnevex", "P");
        Message.ErrorWithContext(telnevexInst.ClassNumber, telnevexInst.FolderNumber, telnevexInst.RecordNumber, "GatSynebex000026", new object[] { displayValue });
      }
    }

  }
}
