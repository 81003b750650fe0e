using System.Reflection;
using System.Xml;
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
using Noris.Cyvelin.Srv;
using Noris.UI.Window;


namespace Noris.Cyvelin.Synebex
{
  public class StavZakazkyInst : NrsInstance
  {
    #region Virtual method

    /// <summary>
    /// Every new state record starts dated today and assigned to the current user.
    /// NastavAktualniOperaci relies on this, because after Reset it sets only zakazka and
    /// pracoviste.
    /// </summary>
    protected override void ResetAfter(ResetEventArgs e)
    {
      //// Implementace akce po uvolnění nového záznamu pro editaci

      Master.SetItem(0, "datum", Noris.LCS.Base.Globals.GetDate());
      DataContainer.SetRelation(Master, 0, "zamestnanec", gCache.UserNumber);
      
      //**// Virtual method: DataStore Event
      //   Descr:      Reset data after data reset. Use this method to set initial value of master record and for posibility to change no set data.
      //   Ref.class:  Noris.Srv.NrsInstance (Noris.Srv, Assembly:Noris.Srv)
      //*//
    }
    #endregion Virtual method

    #region Public method
    
    /// <summary>
    /// Static hook for window setup. All menu handling is delegated to the shared DisableMenu
    /// helper.
    /// </summary>
    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      Cyvelin.Srv.Globals.DisableMenu(e);
    }
    
    #endregion Public method

    #region Xml Event handlers

    /// <summary>
    /// FormProtectInstance runs after every retrieve, so each loaded record passes through it
    /// before the form shows it.
    /// </summary>
    protected override void RetrieveAfter(RetrieveEventArgs e)
    {
      //// Implementace akce po naètení dat

      Noris.LCS.Base.Globals.FormProtectInstance(this);

      //**// XML event handler: DataStore Event
      //  Descr:      Data export after retrieve.
      //  When:       after (Noris.Srv.NrsInstance.RetrieveAfter)
      //  Ref.class:  Noris.Srv.NrsInstance (Noris.Srv, Assembly:Noris.Srv)
      //  Name:       RetrieveAfter
      //*//

    }
    #endregion Xml Event handlers
  }
}
