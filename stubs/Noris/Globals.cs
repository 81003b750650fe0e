// Stand-in of the ERP platform (Helios Green / Noris), not the real one: platform globals and the
// window parameters of a record form.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Noris.LCS.Base
{
    public static class Globals
    {
        public static DateTime GetDate() => DateTime.Today;

        /// <summary>The form shows the instance read-only.</summary>
        public static void FormProtectInstance(Noris.Srv.NrsInstance instance) => instance.FormProtected = true;
    }
}

namespace Noris.UI
{
    public class MenuItem
    {
        public enum ItemTypes { FunctionKey, Function }
        public string Name { get; set; }
        public ItemTypes ItemType { get; set; }
        public bool Enable { get; set; } = true;
        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public MenuItem Find(string name, ItemTypes type) =>
            Items.FirstOrDefault(i => i.ItemType == type && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class Menu
    {
        /// <summary>The form's menu bar: [0] holds the function keys NEW, UPDATE, DELETE.</summary>
        public List<MenuItem> MenuBar { get; } = new List<MenuItem>
        {
            new MenuItem { Items = { new MenuItem { Name = "NEW" }, new MenuItem { Name = "UPDATE" }, new MenuItem { Name = "DELETE" } } }
        };

        public bool Enabled(string key) => MenuBar[0].Find(key, MenuItem.ItemTypes.FunctionKey)?.Enable != false;
    }
}

namespace Noris.UI.Window
{
    public class WindowParamsEventArgs : EventArgs
    {
        public Noris.UI.Menu Menu { get; } = new Noris.UI.Menu();
    }
}
