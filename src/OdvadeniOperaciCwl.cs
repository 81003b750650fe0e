/*
 * Starts the operation-recording dialog for one selected record. Init rejects any selection other
 * than exactly one record and checks the record's state against VeVyrobe and Pozastaveno, then
 * opens OperaceDP for it.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Implementace COWLEY
    /// </summary>
    internal class OdvadeniOperaciCwl : Noris.Srv.NrsCowley
	{
        protected override void Init(InitEventArgs e)
        {
            if (base.RecordNumbers.Count != 1)
                Message.Error("Funkci lze spustit pouze nad jedním záznamem!");
            ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.VeVyrobe, StavZakazky.Pozastaveno }, base.RecordNumbers[0]);          
            OperaceDP operaceZakazky = new OperaceDP(this.RecordNumbers[0]);
            operaceZakazky.OpenDialog();
        }

        public void odvadeni_operaci()
        {
        }
    }
}
