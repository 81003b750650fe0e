/*
 * Runs the flat-rate item procedure on a single order. Init reports an error unless exactly one
 * record is selected, requires state VeVyrobe or Pozastaveno, and opens the OperaceDP dialog in
 * "pausal" mode for that record. The run method then counts the flat-rate operations not yet
 * handed over and reports an error if any remain.
 */
using Noris.Kernel;
using Noris.LCS.Base;
using Noris.LCS.Base.ExtContract;
using Noris.Srv;
using System.Collections.Generic;


namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Cowley pro proceduru odvedení paušálních položek v zakázce.
	/// </summary>
	internal class OdvedeniPausalnichPolozekCwl : NrsCowley
	{
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1) Message.Error("Funkci lze spouštět nad jedním záznamem!");
            
            ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.VeVyrobe, StavZakazky.Pozastaveno }, RecordNumbers[0]);

            OperaceDP op = new OperaceDP(RecordNumbers[0]);
            op.OpenDialog(this, "pausal");
        }

        /// <summary>
        /// Zajistí odvedení paušálních položek v zakázce.
        /// </summary>
        public void OdvedeniPausalnichPolozek()
        {
            List<ZakazkyInst.pair> neodvedene = null;
            if (ZakazkyInst.NeodvedenePausaly(RecordNumbers[0], out neodvedene) > 0) Message.Error("Nebyly odvedeny všechny paušální operace!");
        }
    }
}
