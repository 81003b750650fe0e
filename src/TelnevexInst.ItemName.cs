/*
 * Gives each instance an ItemName object whose read-only fields hold column names equal to the
 * field names, so callers can write ItemName.stav instead of a string literal.
 */
namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Názvy sloupců třídy Telnevex (22228).
    /// </summary>
    public partial class TelnevexInst
    {
        public class ItemNames
        {
            public readonly string stav = "stav";
            public readonly string prijal = "prijal";
            public readonly string datum = "datum";
            public readonly string schvalil = "schvalil";
            public readonly string datum_schvaleni = "datum_schvaleni";
            public readonly string vyradil = "vyradil";
            public readonly string datum_vyrazeni = "datum_vyrazeni";
        }

        public readonly ItemNames ItemName = new ItemNames();
    }
}
