/*
 * Recalculates prices for each selected record in its own transaction, advancing the progress bar
 * by one per record.
 */
using System;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Attributes;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Implementace COWLEY
    /// </summary>
    internal class PrepocetKalkulaciCwl : Noris.Srv.NrsCowley
    {
        #region Public
        protected override void Init(InitEventArgs e)
        {
            Progress.Init(0, RecordNumbers.Count);
        }
        #endregion

        /// <summary>
        /// Přepočítává kalkulace.
        /// </summary>
        public void prepocet_kalkulaci()
		{
            foreach (int zakazka in RecordNumbers) try
            {
                DbTransaction.Current.Begin();
                ZakazkyInst.PrepocetCen(zakazka, true, true); 
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // A failing record is skipped when its transaction is the outer one. Inside a
                // nested transaction the exception is rethrown to the enclosing caller, and End
                // still runs first.
                if (DbTransaction.Current.IsNested) throw;
            }
            finally
            {
                DbTransaction.Current.End();
                Progress.DoProgressRelative(1);    
            }
        }
    }
}
