using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.Srv
{
    /// <summary>Společné pomocné metody modulu.</summary>
    public static class Globals
    {
        /// <summary>Okno nenabízí nový záznam, změnu ani smazání.</summary>
        public static void DisableMenu(WindowParamsEventArgs e)
        {
            foreach (string key in new[] { "NEW", "UPDATE", "DELETE" })
            {
                MenuItem mi = e.Menu.MenuBar[0].Find(key, MenuItem.ItemTypes.FunctionKey);
                if (mi != null) mi.Enable = false;
            }
        }
    }
}
