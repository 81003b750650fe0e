/*
 * Checks selected orders against their pre-calculation, each in its own transaction. An order must
 * have all lump-sum items settled and all operations calculated after a price recalculation. It is
 * marked as checked when it has no pre-calculation or lies within tolerance. An order outside
 * tolerance raises an error when several are selected. When it is the only selected order, it is
 * flagged instead, and Done opens the visual check.
 */
using System.Collections.Generic;

using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base.WorkflowObjects;
using Noris.LCS.Base.CowleyObjects;
using Noris.LCS.Base.UtilityObjects;
using Noris.LCS.Interface;

namespace Noris.Cyvelin.Synebex
{
    class KontrolaPredkalkulaceCwl : Noris.Srv.NrsCowley
    {
        /// <summary>
        /// Set by kontrola_predkalkulace only for a single selected order outside tolerance; read
        /// in Done.
        /// </summary>
        private bool _VizualniKontrola = false;

        protected override void Init(Noris.Srv.NrsCowley.InitEventArgs e)
        {

        }

        public void kontrola_predkalkulace()
        {
            // Reset on every run, so a flag from an earlier run cannot open the dialog.
            _VizualniKontrola = false;
            for (int i = 0; i < this.RecordNumbers.Count; i++)
                try
                {
                    DbTransaction.Current.Begin();

                    int recNum = this.RecordNumbers[i];

                    List<ZakazkyInst.pair> PauzyNeodvedene;
                    if (ZakazkyInst.NeodvedenePausaly(recNum, out PauzyNeodvedene) > 0)
                        Message.ErrorWithContext(0, 0, recNum, "Nebyly odvedeny všechny paušální operace!");

                    ZakazkyInst.PrepocetCen(recNum, true, false);
                    if (!ZakazkyInst.Zkalkulovano(recNum))
                        Message.ErrorWithContext(0, 0, recNum, "K zakázce existují nezkalkulovaná odvedení operací!");

                    // A missing pre-calculation reads as 0, and the order is then marked as
                    // checked without the tolerance test.
                    int predkalkulace = SqlSelect.GetAttributeInt32(22017, recNum, "predkalkulace", false, 0);
                    if (predkalkulace == 0)
                    { // pokud je predkalkulace prazdna už práce nebyly kontrolovány vedoucím pracoviště
                        ZakazkyInst.OznacOdvedeniZaZkontrolovane(recNum);
                    }
                    else
                    {
                        if (ZakazkyInst.OdvedeniVToleranci(recNum))
                        {
                            ZakazkyInst.OznacOdvedeniZaZkontrolovane(recNum);
                        }
                        else
                        {
                            if (this.RecordNumbers.Count == 1)
                            {
                                _VizualniKontrola = true;
                            }
                            else
                                Message.ErrorWithContext(0, 0, recNum, "Zakázka neprošla kontrolou s předkalkulací!");
                        }
                    }
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // Inside an outer transaction the error propagates to the caller. Otherwise it
                    // is swallowed and the loop moves on to the next order.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }

        }

        protected override void Done(Noris.Srv.NrsCowley.DoneEventArgs e)
        {
            // An inner (nested) run never opens the visual check; it runs only at top level with
            // exactly one selected order.
            if (!this.InnerCowley)
            {
                if (this.RecordNumbers.Count == 1)
                {
                    if (_VizualniKontrola)
                    {
                        DPkontrola kontrola = new DPkontrola(this.RecordNumbers[0]);
                        kontrola.OpenDialog();
                    }
                }
            }
        }
    }
}
