using System;
using System.Linq;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>Instance třídy Zakázky (22017).</summary>
    public class ZakazkyInst : NrsInstance
    {
        public const int CisloTridy = 22017;

        /// <summary>Hodnota atributu stav_zakazky pro stav.</summary>
        public static string StavValue(StavZakazky stav)
        {
            return ((int)stav).ToString();
        }

        /// <summary>Chyba, pokud zakázka není v některém z povolených stavů.</summary>
        public static void KontrolaPovolenychStavu(StavZakazky[] povolene, int zakazka)
        {
            KontrolaPovolenychStavu(povolene, zakazka, SqlSelect.GetAttributeString(CisloTridy, zakazka, "stav_zakazky", false));
        }

        /// <summary>Chyba, pokud stav zakázky není některý z povolených.</summary>
        public static void KontrolaPovolenychStavu(StavZakazky[] povolene, int zakazka, string stav)
        {
            if (!povolene.Any(p => StavValue(p) == stav))
                Message.ErrorWithContext(CisloTridy, SqlSelect.GetFolderNumber(zakazka), zakazka, "Zakázka je ve stavu %0, funkce je povolena jen ve stavu %1.",
                    stav, string.Join(", ", povolene.Select(StavValue)));
        }

        /// <summary>Nastaví stav zakázky.</summary>
        public void SetStavZakazky(StavZakazky stav)
        {
            DataContainer.SetItem(Master, 0, "stav_zakazky", StavValue(stav));
        }
    }
}
