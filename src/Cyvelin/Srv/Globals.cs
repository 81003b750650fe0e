using Noris.Srv;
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

        /// <summary>Do menu přidá položku pro každou funkci; akcí položky je akce funkce.</summary>
        public static void AddFunctionToMenu(MenuItem menu, Int32Array funkce)
        {
            foreach (int cislo in funkce)
            {
                string akce = Noris.Repo.Functions.GetAction(cislo);
                if (akce != null)
                    menu.Items.Add(new MenuItem(Noris.Repo.Functions.GetName(cislo), akce, MenuItem.ItemTypes.Link, "", false, null, true));
            }
        }
    }
}
