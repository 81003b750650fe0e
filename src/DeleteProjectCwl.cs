/*
 * Deletes the WebFlex project of each selected job and then resets the job's WebFlex fields. Each
 * row first gets a warning if webflex_id is empty. Then the delete URL, with TEMP_ID set to the
 * stored id, goes through _ReadXML. Finally the class 22017 record gets webflex_id cleared,
 * stav_korektury set to "N" and kolo_korektury set to 0.
 */
using System.Data;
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
using Noris.Srv.IO;
using ASOL.ScriptClientTools;
using System;
using System.Xml.Schema;

namespace Noris.Cyvelin.Synebex
{
  public class DeleteProjectCwl : WebFlexCwl
  {
    public void DeleteProject()
    {
      Datastore dsMaster = _GetData();
      for (int i = 0; i < dsMaster.RowCount(); i++)
      {
        try
        {
          Progress.DoProgressRelative(1);
          _CheckWebflexId(dsMaster.Rows[i]);
          _DeleteProject(dsMaster.Rows[i]);
          // The reset runs only after _DeleteProject returns. If the WebFlex call raises an
          // NrsException, the catch below skips it and the stored id remains.
          _UpdateZakazka(dsMaster.GetItemInt32(i, "zakazka"));
        }
        catch (NrsException e)
        {
          if (DbTransaction.IsTransaction) throw;
        }
      }
    }

    private void _DeleteProject(DataRow dr)
    {
      string webflexId;
      if (_ExistsProject(dr, out webflexId))
      {
        string url = _GetUrl(_KodDelete);
        url = url.Replace("TEMP_ID", webflexId);
        _ReadXML(url);
      }
      else
      {
        int zakazka = Datastore.GetItemInt32(dr,"zakazka");
        Message.WarningWithContext(0, 0, zakazka,"Projekt se nepodařilo dohledat.");
      }
        
    }

    private void _UpdateZakazka(int zakazka)
    {
      INrsInstance inst = NrsInstance.GetInstance(22017);
      inst.Retrieve(zakazka);
      inst.DataContainer.SetItem(inst.Master, 0, "webflex_id", (string)null);
      inst.DataContainer.SetItem(inst.Master, 0, "stav_korektury", (string)"N");
      inst.DataContainer.SetItem(inst.Master, 0, "kolo_korektury", (int)0);
      inst.Update();
    }
  }
}
