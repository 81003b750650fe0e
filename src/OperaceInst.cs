/*
 * Handles the lifecycle events of the operation records. It supplies the fixed code list for
 * "koncovy_typ", presets two flags on reset and checks "poradi" before an update. It also manages
 * the filter record linked in "filtr". A duplicated record gets its own copy of the source
 * record's filter. Deleting a record deletes its filter too, either in DeleteBefore or in the
 * closing handler that Initialize registers.
 */
using System.Text;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance třídy "Definice operací pro synebex"
    /// </summary>
    public class OperaceInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Class number used by _DuplicateFilter to read the "filtr" attribute of the source
        /// record.
        /// </summary>
        public const int CisloTridy = 22015;
        protected override void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e)
        {
            // e.ActualItem names the column whose code list is being built; only "koncovy_typ"
            // gets the three fixed items, other columns are left as they are.
            switch (e.ActualItem)
            {
                case "koncovy_typ":
                    e.CodeTable.AddCodeTableItem("P", "Příjem", true);
                    e.CodeTable.AddCodeTableItem("E", "Expedice", true);
                    e.CodeTable.AddCodeTableItem("F", "Fakturace", true);
                    break;
            }
        }
        protected override void ResetAfter(Noris.Srv.ResetEventArgs e)
        {
            Master.SetItem(0, "planovani", "N");
            Master.SetItem(0, "obj_dopravy", "N");
        }

        protected override void DuplicateAfter(Noris.Srv.DuplicateEventArgs e)
        {
            _DuplicateFilter(e);
        }

        protected override void CheckBeforeUpdate(Noris.Srv.UpdateEventArgs ea)
        {
            // Only active records ("A") are checked: an empty poradi is an error, and so are 0 or
            // 100; 1 and 99 pass.
            if (Master.GetItemString(0, "aktivni", "") == "A")
            {
                if (Master.IsNull(0, "poradi"))
                {
                    Message.Error("Aktivní operace musí mít nastaveno pořadí.");
                }
                else
                {
                    int poradi = Master.GetItemInt32(0, "poradi", 0);
                    if (poradi <= 0 || poradi > 99)
                        Message.Error("Pořadí může nabývat pouze hodnot z rozmezí 1-99.");
                }
            }
        }

        protected override void DeleteBefore(Noris.Srv.DeleteEventArgs e)
        {
            // Outside a form the record is loaded first, so that Master holds the "filtr" value
            // that _DeleteFilter reads.
            if (!IsForm) Retrieve();
            _DeleteFilter();
        }

        protected override void Initialize(Noris.Srv.InitializeEventArgs e)
        {
            // Covers instances opened for deletion, which remove their filter when they close.
            OnClosingEvent += OperaceInst_OnClosingEvent;
        }

        void OperaceInst_OnClosingEvent(object sender, Noris.Srv.OnClosingEventArgs e)
        {
            if (OpenFor == Noris.Srv.OpenForType.Delete) _DeleteFilter();
        }

        void _DuplicateFilter(Noris.Srv.DuplicateEventArgs e)
        {
            int filtr_old = Noris.Srv.SqlSelect.GetAttributeInt32(CisloTridy, e.SourceRecordNumber, "filtr");
            // A value of 0 or below means the source had no filter, so the copy gets an empty
            // "filtr".
            if (filtr_old > 0)
            {
                int filtr_new;
                Noris.Srv.BigFilter filter = new Noris.Srv.BigFilter(filtr_old);
                string sql = "select nazev from lcs.filters where cislo_filtru = " + Noris.Srv.Format.ToSql(filtr_old);
                string nazev = Noris.Srv.SqlSelect.GetString(sql);
                // The filter is saved again under the source filter's name, and the new number
                // replaces the copied reference, so the two records don't share one filter.
                filtr_new = filter.SaveAs(nazev);
                Master.SetItem(0, "filtr", filtr_new);
                // Resets the cached lcs.filters store so that it reloads.
                Stores.Manager.ResetStores(@"lcs.filters");
            }
            else
                Master.SetNull(0, "filtr");
        }

        void _DeleteFilter()
        {
            int filtr = Master.GetItemInt32(0, "filtr", 0);
            if (filtr > 0)
                Noris.Srv.NrsInstance.Delete(575, filtr); // 575 je tridni cislo_tridy filtru
        }
    }
}
