using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.Srv
{
    /// <summary>Společné pomocné metody modulu.</summary>
    public static class Globals
    {
        /// <summary>Měna zákazníka (lcs.org_odberatel.kod_meny), jinak hlavní měna.</summary>
        public static string GetKodMenyZakaznika(int organizace)
        {
            return SqlSelect.GetString("select kod_meny from lcs.org_odberatel where organizace = " + Format.ToSql(organizace), null)
                ?? Noris.Repo.SystemConfig.CurrentInfo.MainCurrencyCode;
        }

        /// <summary>Uvedené sloupce řádku dostanou ochranu protect, ostatní opačnou.</summary>
        public static void ProtectRow(Datastore ds, int row, StringArray sloupce, bool protect)
        {
            foreach (System.Data.DataColumn c in ds.Columns)
                ds.Form.CellProtect(row, c.ColumnName, sloupce.Contains(c.ColumnName) ? protect : !protect);
        }

        /// <summary>Smaže soubor na serveru, pokud existuje.</summary>
        public static void RemoveFileOnServer(string soubor)
        {
            if (System.IO.File.Exists(soubor)) System.IO.File.Delete(soubor);
        }

        /// <summary>Položka konfigurace zakázek pořadače, jinak výchozí hodnota.</summary>
        public static T GetConfigurationItem<T>(int poradac, string polozka, T vychozi)
        {
            var radek = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDataRow("select * from lcs.zakazky_config where cislo_poradace = " + Format.ToSql(poradac));
            if (radek == null || !radek.Table.Columns.Contains(polozka) || radek[polozka] is System.DBNull) return vychozi;
            return Datastore.GetItem<T>(radek, polozka);
        }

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

namespace Noris.Cyvelin.Srv.Attributes
{
    /// <summary>Jmenný prostor atributů modulu (zatím bez vlastních typů).</summary>
    internal static class NamespaceMarker { }
}
