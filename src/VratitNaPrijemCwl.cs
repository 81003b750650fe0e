/*
 * Puts each selected record back to the NaPrijmu state and sets its current operation to 0. Each
 * record runs in its own transaction, and only records in the VeVyrobe or Pozastaveno state are
 * allowed.
 */
namespace Noris.Cyvelin.Synebex
{
	using System;
	using Noris.Srv;
	using Noris.Cyvelin.VD;

	public class VratitNaPrijemCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			// The range equals the record count. The finally block advances it by one per record,
			// including records that fail.
			this.Progress.Init(0, this.RecordNumbers.Count);
		}

		public void VratitNaPrijem()
		{
				INrsInstance instance = NrsInstance.GetInstance(this.ClassNumber);
				
				StavZakazky[] PovoleneStavy = {StavZakazky.VeVyrobe, StavZakazky.Pozastaveno};
				foreach (int zakazka in this.RecordNumbers)
				{
					try
					{
						DbTransaction.Current.Begin();
						instance.Retrieve(zakazka);
						
						string stavZakazky = instance.Master.GetItemString(0,"stav_zakazky");
						ZakazkyInst.KontrolaPovolenychStavu(PovoleneStavy, zakazka, stavZakazky);
						
						instance.DataContainer.SetItem(instance.Master, 0, "stav_zakazky", ZakazkyInst.StavValue(StavZakazky.NaPrijmu));
						// Zapiseme operaci = 0 do Aktualni_operace
						PosliDalCwl.NastavAktualniOperaci(instance, 0);
						instance.Update();

						DbTransaction.Current.SetComplete();
					}
					catch (NrsException)
					{
						// Inside a nested transaction the exception is rethrown. Otherwise it is
						// swallowed, End runs without SetComplete having been reached, and the
						// loop moves on to the next record.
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
