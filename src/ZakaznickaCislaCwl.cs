/*
 * Turns a multi-line text parameter into relations from the current record to subjects in folder
 * 22147, creating any subject whose reference is not yet there. Each non-blank line is looked up
 * by reference. If it is missing, it is inserted through one reused instance, and then it is
 * linked.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex {
    class ZakaznickaCislaCwl : NrsCowley {
        public void ZakaznickaCisla() {
            string names = Params.GetItemString(0, "vstup", string.Empty);
            // Poradac 22147 - Zaknicka cisla
            NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(13, 22147);

            int recno = 0;

            if (!string.IsNullOrEmpty(names)) {
                // Only CRLF separates lines, so the input "A\r\n\r\n B " gives "A" and " B ",
                // which are trimmed to "A" and "B".
                string[] ns = names.Split(new string[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var v in ns) {
                    string referenceSubjektu = v.Trim();
                    if (referenceSubjektu.Length > 0) {
                        recno = SqlSelect.GetInt32("SELECT cislo_subjektu FROM lcs.subjekty WHERE cislo_poradace=22147 and reference_subjektu=" + Format.ToSql(referenceSubjektu), 0);
                        // A result of 0 is the lookup default and means that no matching subject
                        // exists.
                        if (recno == 0) {
                            inst.Reset();
                            inst.Master.SetItem(0, "reference_subjektu", referenceSubjektu);
                            inst.Update();
                            recno = inst.RecordNumber;
                        }
                        Instance.MasterRelations.AddRelation(22517, recno, RelationSide.SubjektLeft);
                    }
                }
            }
        }
    }
}
