/*
 * Hooks into a KartyRRVystaveniIDCwl through its PridejSubjektPolozkaEvent. The handler attaches
 * e.Subjekt to e.Row as the obchodni_pripad item for class 22017, or as relation 23164 for class
 * 22269.
 */
using Noris.LCS.MIS;
using Noris.Srv;


namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Datová funkce pro karty rozpracované výroby, vyvolaných z instančního pohledu <see cref="Noris.LCS.MIS.KartyRRVystaveniIDI" />
	/// </summary>
	public class KartyRRVystaveniIDFE : Noris.Srv.IFunctionExtender
    {
        private KartyRRVystaveniIDCwl _Cwl;

        public void Register(Noris.Srv.IEnableFunctionExtenders sender, Noris.Srv.FunctionExtenderEventArgs e)
        {
            // The sender must be a KartyRRVystaveniIDCwl; for any other type the as-cast gives
            // null and the subscription on the next line throws.
            this._Cwl = sender as Noris.LCS.MIS.KartyRRVystaveniIDCwl;
            this._Cwl.PridejSubjektPolozkaEvent += _Cwl_PridejSubjektPolozkaEvent;
        }

        private void _Cwl_PridejSubjektPolozkaEvent(object sender, Noris.LCS.MIS.KartyRRVystaveniIDCwl.PridejSubjektPolozkaEventArgs e)
        {
            switch (e.CisloTridy)
            {
                case 22017:
                    e.InstID.Entries.SetItem(e.Row, "obchodni_pripad", e.Subjekt);
                    break;
                case 22269:
                    e.InstID.EntriesRelations.AddRelation(23164, e.Subjekt, e.Row);
                    break;
            }

            // Set after the switch, so every class number is reported as supported, including
            // those neither case handles.
            e.Podporovano = true;
        }
    }
}
