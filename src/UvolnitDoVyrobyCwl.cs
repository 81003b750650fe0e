/*
 * Moves each selected zakázka from state NaPrijmu to VeVyrobe, each in its own transaction. For
 * each one it checks the state, finds the first route operation, sets the new state and current
 * operation, and saves. Init sizes the progress bar to the record count, and the loop advances it
 * once per zakázka.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>Uvolní zakázky na příjmu do výroby: aktuální operací bude první operace postupu.</summary>
    public class UvolnitDoVyrobyCwl : NrsCowley
    {
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            this.Progress.Init(0, this.RecordNumbers.Count);
        }

        public void UvolnitDoVyroby()
        {
            INrsInstance instance = NrsInstance.GetInstance(this.ClassNumber);
            foreach (int zakazka in this.RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    instance.Retrieve(zakazka);
                    ZakazkyInst.KontrolaPovolenychStavu(new StavZakazky[] { StavZakazky.NaPrijmu }, zakazka, instance.Master.GetItemString(0, "stav_zakazky"));

                    int prvniOperace = PosliDalCwl.PrvniOperace(zakazka);
                    if (prvniOperace == 0) Message.ErrorWithContext(ClassNumber, FolderNumber, zakazka, "Zakázka nemá žádnou operaci postupu.");

                    instance.DataContainer.SetItem(instance.Master, 0, "stav_zakazky", ZakazkyInst.StavValue(StavZakazky.VeVyrobe));
                    PosliDalCwl.NastavAktualniOperaci(instance, prvniOperace);
                    instance.Update();

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // An NrsException skips SetComplete, and the loop goes on with the next
                    // zakázka. Inside a nested transaction it is rethrown to the caller instead.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    this.Progress.DoProgressRelative(1);
                    DbTransaction.Current.End();
                }
            }
        }
    }
}
