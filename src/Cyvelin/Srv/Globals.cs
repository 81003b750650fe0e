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

        /// <summary>Státní svátky ČR v roce, včetně Velkého pátku a Velikonočního pondělí.</summary>
        public static DateTimeArray SvatkyCZ(int rok)
        {
            // Velikonoční neděle (gregoriánský výpočet)
            int a = rok % 19, b = rok / 100, c = rok % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            var nedele = new System.DateTime(rok, (h + l - 7 * m + 114) / 31, (h + l - 7 * m + 114) % 31 + 1);
            var svatky = new DateTimeArray { nedele.AddDays(-2), nedele.AddDays(1) };
            foreach (var (mesic, den) in new[] { (1, 1), (5, 1), (5, 8), (7, 5), (7, 6), (9, 28), (10, 28), (11, 17), (12, 24), (12, 25), (12, 26) })
                svatky.Add(new System.DateTime(rok, mesic, den));
            return svatky;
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
