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
  /// Instance class that adds nothing to NrsInstance beyond an empty ResetAfter hook.
  /// </summary>
  public class PrilohyInst : NrsInstance
  {
    #region Virtual method

    /// <summary>
    /// The body is empty, so a reset keeps whatever NrsInstance itself sets on the new record.
    /// </summary>
    protected override void ResetAfter(ResetEventArgs e)
    {
      //// Implementace akce po uvolnění nového záznamu pro editaci

      //**// Virtual method: DataStore Event
      //   Descr:      Reset data after data reset. Use this method to set initial value of master record and for posibility to change no set data.
      //   Ref.class:  Noris.Srv.NrsInstance (Noris.Srv, Assembly:Noris.Srv)
      //*//
    }
    #endregion Virtual method
  }
}
