/*
 * Instance logic for checklist records. In the window menu it disables the NEW, UPDATE and DELETE
 * function keys when they are present, and every reset stamps datum_potvrzeni with the current
 * date, which KontrolaDP reads back after saving.
 */
using Noris.Kernel;
using Noris.Srv;

using Noris.Repo;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(ClassNumbers.KONTROLNI_LIST_22)]
    [NrsInstanceEvents(InstanceEvents.WindowParams, true)]
    class KontrolniListInst : NrsInstance
    {
        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {

            Noris.UI.MenuItem mi = null;
            // Find can return null when the menu has no such key, so each disable is guarded.
            mi = e.Menu.MenuBar[0].Find("NEW", Noris.UI.MenuItem.ItemTypes.FunctionKey); if (mi != null) mi.Enable = false;
            mi = e.Menu.MenuBar[0].Find("UPDATE", Noris.UI.MenuItem.ItemTypes.FunctionKey); if (mi != null) mi.Enable = false;
            mi = e.Menu.MenuBar[0].Find("DELETE", Noris.UI.MenuItem.ItemTypes.FunctionKey); if (mi != null) mi.Enable = false;

        }
        protected override void ResetAfter(ResetEventArgs e)
        {
            // Because this runs after every Reset, a newly built record always carries today's
            // date unless code overwrites it afterwards.
            Master.SetItem(0, "datum_potvrzeni", Globals.GetDate());
        }
    }
}
