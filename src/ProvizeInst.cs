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
  /// Instance class whose save check requires an organizace or a skupina_zbozi.
  /// </summary>
  public class ProvizeInst : NrsInstance
  {
    #region Virtual methods

    protected override void CheckBeforeUpdate(UpdateEventArgs ea)
    {
      //// Implementace akce pøi ovìøení DS pøed aktualizací èi operaèNím souborem

      if ((Master.IsNull(0, "organizace") && Master.IsNull(0, "skupina_zbozi")))
        Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "Musí být zadána organizace nebo skupina zboží.");

      //**// Virtual method: DataStore Event
      //   Descr:      Checks the DS in the case of changes in the database. This method is called, when the program calls the Update method in the context of a database
      //               transaction. If there is no database transaction, it directly calls the CheckBeforeTransaction method.
      //               During the ea.Update edit, a NrsException exception may occur to trigger the void operation.
      //                
      //   Ref.class:  Noris.Srv.NrsInstance (Noris.Srv, Assembly:Noris.Srv)
      //*//
    }
    #endregion Virtual methods
  }
}
