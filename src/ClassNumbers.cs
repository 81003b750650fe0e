/*
 * Integer class numbers of the module, kept as constants for code that refers to classes by
 * number.
 */
namespace Noris.Cyvelin.Synebex
{
    /// <summary>Čísla tříd modulu.</summary>
    public static class ClassNumbers
    {
        public const int OPERACE_POSTUPU_22 = 22296;
        public const int KONTROLA_OPERACE_22 = 22298;
        public const int KONTROLNI_LIST_22 = 22299;
        public const int KONTROLA_35_RSTROM = 35;
    }
}
