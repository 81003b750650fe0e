namespace Noris.Cyvelin.Synebex
{
    /// <summary>Čísla tříd modulu.</summary>
    public static class ClassNumbers
    {
        public const int KONTROLNI_LIST_22 = 22299;
    }
}
