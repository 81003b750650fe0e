/*
 * Archives each selected record through ZakazkyInst.Archivace. When the record's dtp attribute in
 * class 22017 is exactly "A", it also runs the CompleteProject function of class 22017 on that
 * record, in the record's own folder. An NrsException skips to the next record, and progress
 * advances once per record in finally.
 */
using static Noris.Repo.Classes;
using Noris.Srv;
using System.Collections.Generic;

namespace Noris.Cyvelin.Synebex
{
  public class ArchivaceCwl : NrsCowley
  {
    protected override void Init(NrsCowley.InitEventArgs e)
    {
      Progress.Init(0, RecordNumbers.Count);
    }

    public void Archivace()
    {
      foreach (int recordNumber in (List<int>)RecordNumbers)
      {
        try
        {
          ZakazkyInst.Archivace(recordNumber, this);
          if ("A" == SqlSelect.GetAttributeString(22017, recordNumber, "dtp"))
          {
            using (INrsCowley cowley = NrsCowley.GetCowley(22017, "CompleteProject", SqlSelect.GetFolderNumber(recordNumber)))
            {
              // The nested function is initialised with just this one record and with this
              // function as its caller.
              cowley.Initialize(recordNumber, this);
              cowley.ParamsOK = true;
              cowley.ParamsOK = true;
              cowley.Run();
            }
          }
        }
        catch (NrsException ex)
        {
          continue;
        }
        finally
        {
          Progress.DoProgressRelative(1);
        }
      }
    }
  }
}
