/*
 * Order states as numeric codes, spaced in steps of ten.
 */
namespace Noris.Cyvelin.Synebex
{
    public enum StavZakazky
    {
        NaPrijmu = 10,
        VeVyrobe = 20,
        Pozastaveno = 30,
        Expedovano = 40,
        Stornovano = 50,
        Ukonceno = 60
    }
}
