/*
 * Creates a WebFlex project for each selected job that lacks one and writes the returned project
 * id back to the job. Rows come from the shared _GetData query. Each row advances the progress bar
 * and passes _CheckRunable. Then _CreateProject fills the create URL, _ReadXML returns the
 * projectID from the reply, and _UpdateZakazka stores it in webflex_id on class 22017.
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
using Noris.Repo;
using ASOL.ScriptClientTools;
using System;
using System.Xml.Schema;

namespace Noris.Cyvelin.Synebex
{
  public class CreateProjectCwl : WebFlexCwl
  {
    public void CreateProject()
    {
      Datastore dsMaster = _GetData();
      for (int i = 0; i < dsMaster.RowCount(); i++)
      {
        try
        {
          Progress.DoProgressRelative(1);
          
          _CheckRunable(dsMaster.Rows[i]);
          bool lHasUpdateStavKorektury = true;
          string webflexId; 
          if (_ExistsProject(dsMaster.Rows[i], out webflexId))
          {
            // _ExistsProject only copies webflex_id, so a project is created only when that column
            // is empty. An existing id is written back unchanged.
            if (string.IsNullOrEmpty(webflexId)) webflexId = _CreateProject(dsMaster.Rows[i]);
            _UpdateZakazka(dsMaster.GetItemInt32(i, "zakazka"), webflexId, lHasUpdateStavKorektury);
          }
        }
        catch (NrsException e)
        {
          if (DbTransaction.IsTransaction) throw;
        }

      }

    }

    private void _CheckRunable(DataRow dr)
    {
      string zakazkaRefer = Datastore.GetItemString(dr, "zakazka_refer");
      string dtp = Datastore.GetItemString(dr, "dtp");
      // dtp must equal "A"; any other value, empty included, gives error GatSynebex000010 with the
      // job reference and attribute name. A filled webflex_id only gives a warning.
      if (dtp != "A") Message.Error("GatSynebex000010", zakazkaRefer, Attributes.GetName(22017, "lcs.zakazky.dtp"));
      
      string webflexId = Datastore.GetItemString(dr, "webflex_id");
      if(!string.IsNullOrEmpty(webflexId)) Message.Warning("GatSynebex000011", zakazkaRefer, Attributes.GetName(22017, "lcs.zakazky.webflex_id") );

    }

    private string _CreateProject(DataRow dr)
    {
      string url = _GetUrl(_KodCreate);
      string description = _GetDescription(dr);
      // Each value is escaped with Uri.EscapeDataString so spaces and reserved characters survive
      // in the query string. The template name falls back to "Synebex" when the row has none.
      url = url.Replace("TEMP_NAME", Uri.EscapeDataString(Datastore.GetItemString(dr, "vyrobek_refer", string.Empty)));
      url = url.Replace("TEMP_DESCRIPTION", Uri.EscapeDataString(description));
      url = url.Replace("TEMP_TEMPLATE", Uri.EscapeDataString(Datastore.GetItemString(dr, "template_nazev", "Synebex")));
      return _ReadXML(url);
    }


    private void _UpdateZakazka(int zakazka, string webflexId, bool hasUpdateStavKorektury)
    {
      using INrsInstance inst = NrsInstance.GetInstance(22017);
      inst.Retrieve(zakazka);
      inst.DataContainer.SetItem(inst.Master, 0, "webflex_id", webflexId);
      inst.Update();
    }
  }
}
