/*
 * Configuration record handler that maps several relation columns to fixed class numbers and
 * checks a directory path when a button is clicked. RelationData picks the target class by column
 * name, and grouped columns share one class. ItemButtonClicked reads the path from the master row
 * and reports whether that directory exists.
 */
using System.IO;
using Noris.Srv;
using Noris.LCS.Base.Managers;
using Noris.LCS.Base.WorkTypes;
using H = Noris.LCS.Base.WorkTypes.HelpParams;

namespace Noris.Cyvelin.Synebex {
    public class ZakazkyConfigInst : NrsInstance {
        protected override void RelationData(RelationDataEventArgs e) {
            // Columns that are not listed leave e.ClassNumber unchanged.
            switch (e.RelationColumnName) {

                case "poradac_faktur":
                case "poradac_faktur_v_mene":
                case "poradac_predfaktur":
                case "poradac_zaloh_faktur":
                case "poradac_faktur_duflex":
                    e.ClassNumber = 65;
                    break;

                case "archiv_predkalkulace":
                case "poradac_predkalkulaci":
                    e.ClassNumber = 22005;
                    break;

                case "archiv_zakazky":
                    e.ClassNumber = 22017;
                    break;
            }
        }

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e) {
            switch (e.ActualItem) {
                case "test_adresar_pro_dtp_archiv":
                    string path = Master.GetItemString(0, "adresar_pro_dtp_archiv", "");

                    if (string.IsNullOrEmpty(path))
                        Message.Error("Adresář musí být zadán.");

                    // Directory.Exists returns false when the path is missing or cannot be
                    // accessed, and the error then shows the path in place of %0.
                    if (Directory.Exists(path))
                        Message.Info("OK.");
                    else
                        Message.Error("Adresář %0 je nedostupný.", path);
                    break;
            }
        }
    }
}
