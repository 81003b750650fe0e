/*
 * Sends the current description of each selected job to its WebFlex project. _CheckWebflexId warns
 * about a missing id. _UpdateProject then builds the description from print number and product
 * name, escapes it into TEMP_DESCRIPTION, puts the stored id into TEMP_ID and sends it through
 * _ReadXML. The job record itself is not changed.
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
  public class UpdateProjectCwl : WebFlexCwl
  {
    public void UpdateProject()
    {
      Datastore dsMaster = _GetData();
      for (int i = 0; i < dsMaster.RowCount(); i++)
      {
        try
        {
          _CheckWebflexId(dsMaster.Rows[i]);
          _UpdateProject(dsMaster.Rows[i]);
        }
        catch (NrsException e)
        {
          if (DbTransaction.IsTransaction) throw;
        }
      }
    }

    private void _UpdateProject(DataRow dr)
    {
      string webflexId;
      if(_ExistsProject(dr, out webflexId))
      {
        string url = _GetUrl(_KodUpdate);
        string description = _GetDescription(dr);
        // The description is escaped because it joins two free-text parts with a space, which a
        // raw query string cannot carry.
        url = url.Replace("TEMP_DESCRIPTION", Uri.EscapeDataString(description));
        url = url.Replace("TEMP_ID", webflexId);
        _ReadXML(url);
      }
      else Message.Error("Projekt se nepodařilo dohledat.");

    }
  }
}
