using Noris.LCS.Base.WorkTypes;
using Noris.LCS.Base.Managers;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    public class PrintRecordFtr : NrsPrintRecordFeature
    {
        // 13.07.2016 - zvýšení počitadla tisku u operací.
        public override void SetPrintNumber(PrintRecordArgs pra)
        {
            // The base counter update runs first; the operation counters below are raised on top
            // of it.
            base.SetPrintNumber(pra);

            Int32Array arrOutOpMap;
            // Distinct means an operation shared by several printed orders is raised only once.
            string sql = "select distinct aktualni_operace from lcs.zakazky where cislo_subjektu in (" + Format.ToSql(pra.RecordNumbers) + ")";
            // The count check skips the update when no orders match, so the IN list is never
            // empty.
            if (SqlSelect.GetInt32Array(sql, out arrOutOpMap) > 0)
            {
                sql = "update lcs.operace_postupu set tisk = tisk + 1 where cislo_nonsubjektu in (" + Format.ToSql(arrOutOpMap) + ")";
                SqlSelect.ExecuteNonQuery(sql);
            }
        }

        // 08.05.2017 - Zmena na Browse All, pokud je Browse Current, pak pro subjekty co nemaji kopii zahlasi chybu.
        public override bool WantDoAll => true;
    }
}
