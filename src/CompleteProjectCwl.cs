/*
 * Marks each selected record as finished. For every record number it loads an instance of the
 * selected class as ZakazkyInst, calls XmlRipCreate(true), sets webflex_ukoncen to "A", and saves
 * only when the instance reports changes. A private helper puts the stored project id into TEMP_ID
 * of the WebFlex complete URL and sends it through _ReadXML.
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
  public class CompleteProjectCwl : WebFlexCwl
  {
    public void CompleteProject()
    {
      foreach (int zakazka in RecordNumbers)
      {
        try
        {
          using (ZakazkyInst inst = (ZakazkyInst)NrsInstance.GetInstance(RecordNumbersClassNumber))
          {
            inst.Retrieve(zakazka);
            inst.XmlRipCreate(true);
            inst.Master.SetItem(0, "webflex_ukoncen", "A");
            if(inst.HasChanges)
               inst.Update();
          }
        }
        catch (NrsException e)
        {
          // Inside an open database transaction the NrsException is rethrown so the transaction
          // fails with it. Otherwise only this record is skipped and the loop goes on.
          if (DbTransaction.IsTransaction) throw;
        }
      }
    }

    private void _CompleteProject(DataRow dr)
    {
      string webflexId;
      if (_ExistsProject(dr, out webflexId))
      {
        string url = _GetUrl(_KodComplete);
        url = url.Replace("TEMP_ID", webflexId);
        _ReadXML(url);
      }
      else Message.Error("Projekt se nepodařilo dohledat.");
    }
  
  }
}
