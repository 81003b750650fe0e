// Stand-in of the ERP platform (Helios Green / Noris), not the real one: platform globals and the
// window parameters of a record form.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Noris.LCS.Base
{
    public static class Globals
    {
        public static DateTime GetDate() => DateTime.Now;

        /// <summary>Whether quantities in one unit convert to the other (on the card): 1 when they do, else 0 (lcs.prepocet_mj).</summary>
        public static void GetPrepocetMJ(int unitTo, int unitFrom, int card, ref int conversion) =>
            conversion = unitTo == unitFrom || Noris.Srv.SqlSelect.GetInt32("select count(*) from lcs.prepocet_mj where (jednotka_z=" + unitFrom + " and jednotka_na=" + unitTo
                + " or jednotka_z=" + unitTo + " and jednotka_na=" + unitFrom + ") and ifnull(karta," + card + ")=" + card) > 0 ? 1 : 0;

        /// <summary>The form shows the instance read-only.</summary>
        public static void FormProtectInstance(Noris.Srv.NrsInstance instance) => instance.FormProtected = true;
    }
}

namespace Noris.UI
{
    public class MenuItem
    {
        public enum ItemTypes { FunctionKey, Link, User, Button, Normal }

        public MenuItem() { }
        public MenuItem(string text, string action, ItemTypes type, string icon, bool separator, Menu.HotKey hotKey, bool enable)
        {
            Text = text; Action = action; ItemType = type; Enable = enable;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>What ExecuteMenuAction receives.</summary>
        public string Action { get; set; }
        public ItemTypes ItemType { get; set; }
        public bool Enable { get; set; } = true;
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public MenuItem Find(string name, ItemTypes type) =>
            Items.FirstOrDefault(i => i.ItemType == type && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Menu
    {
        public class HotKey { public HotKey(string key, bool ctrl, bool shift) { } }

        /// <summary>The window's menu bar: [0] holds the commands NEW, UPDATE, DELETE as function keys and NEW, DELETE in the user menu and as buttons.</summary>
        public List<MenuItem> MenuBar { get; } = new List<MenuItem>
        {
            new MenuItem { Items = {
                new MenuItem { Name = "NEW" }, new MenuItem { Name = "UPDATE" }, new MenuItem { Name = "DELETE" },
                new MenuItem { Name = "NEW", ItemType = MenuItem.ItemTypes.User }, new MenuItem { Name = "DELETE", ItemType = MenuItem.ItemTypes.User },
                new MenuItem { Name = "NEW", ItemType = MenuItem.ItemTypes.Button }, new MenuItem { Name = "DELETE", ItemType = MenuItem.ItemTypes.Button } } }
        };

        public void AddMenu(MenuItem item) => MenuBar.Add(item);

        /// <summary>Every item of the menu, nested ones included.</summary>
        public IEnumerable<MenuItem> All()
        {
            var stack = new Stack<MenuItem>(MenuBar);
            while (stack.Count > 0)
            {
                var i = stack.Pop();
                yield return i;
                foreach (var c in i.Items) stack.Push(c);
            }
        }

        /// <summary>No item of the command is disabled.</summary>
        public bool Enabled(string key) => MenuBar[0].Items.Where(i => i.Name == key).All(i => i.Enable);
    }
}

namespace Noris.UI.Window
{
    public enum WindowType { Detail }

    public class FormDataParams
    {
        public Noris.Srv.NrsInstance Instance { get; internal set; }
        /// <summary>The form's tab of the records related by this relation.</summary>
        public Noris.Srv.RelationInstanceId TabPageRelationInstanceId { get; set; }
    }

    public class WindowParamsEventArgs : EventArgs
    {
        public Noris.UI.Menu Menu { get; } = new Noris.UI.Menu();
        public WindowType Type { get; internal set; } = WindowType.Detail;
        public FormDataParams FormData { get; } = new FormDataParams();
    }
}
