using System.Reflection;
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


namespace Noris.Cyvelin.Synebex
{
  /// <summary>
  /// Instance class that narrows the "vyrobek" lookup.
  /// </summary>
  public class RipovaniInst : NrsInstance
  {
    #region Virtual methods

    protected override void FormCodeTable(object o, CodeTableEventArgs e)
    {
      //// Implementace akce pøi potøebì otevøít èíselník v aplikaci
      
      switch (e.ActualItem)
      {
        case "vyrobek":
          // The lookup lists only folders (poradace) of class 22019, showing their number and
          // name. Other items keep their default lookup.
          e.CodeTable.Select = "select cislo_poradace, nazev from lcs.poradace where cislo_tridy=22019";
          break;
      }
      
      
      //**// Virtual method: DataForm Event
      //   Descr:      Specifies how the lookup table is opened.
      //   Ref.class:  Noris.Srv.NrsInstance (Noris.Srv, Assembly:Noris.Srv)
      //*//
    }
    #endregion Virtual methods
  }
}
