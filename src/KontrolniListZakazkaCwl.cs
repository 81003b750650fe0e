/*
 * For one selected order that must be in the VeVyrobe state, reads its current operation from
 * "aktualni_operace" and runs the checklist function of OperacePostupuInst for that operation. All
 * of the work is done in Init, and the public method is empty.
 */
using Noris.Cyvelin.VD;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(Assignments = "lcs.zakazky")]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveAssignmentToDatastore, true)]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveDataDefinition, true)]
    [NrsCowleyContext(NrsCowleyContextOptions.SingleRecord, false)]

    class KontrolniListZakazkaCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1)
                Message.Error("Funkci lze spustit pouze nad jedním záznamem");

            // Only VeVyrobe is passed as an allowed state, so orders in any other state are
            // rejected here.
            ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.VeVyrobe }, RecordNumbers[0]);

            // The default of 0 covers an order with no current operation, and the next test then
            // reports the missing relation.
            int aktualniOperace = Noris.Srv.SqlSelect.GetAttributeInt32(base.ClassNumber, RecordNumbers[0], "aktualni_operace", false, 0);
            if (aktualniOperace == 0)
                Message.Error("Zakázka nemá navazaný statický vztah Aktuálni operace (22932)");

            OperacePostupuInst.RunFunctionKontrolniList(aktualniOperace);
        }

        public void KontrolniList()
        {

        }

    }
}
