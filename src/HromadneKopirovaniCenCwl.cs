/*
 * Copies selected order price lists to one or more target organizations, giving each copy the
 * target as its "zakaznik". Init asks the user for targets in a class-12 browse dialog and stores
 * them in _Cilove_organizace. It then validates the selection through _CheckOrganizace before the
 * main method runs. The main method duplicates every selected record once per target inside a
 * single transaction. Records() supplies the SQL list of selected records that every validation
 * query uses.
 */
using System;
using Noris.Kernel;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(Assignments = "lcs.zakazkovy_cenik_65_22")]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveAssignmentToDatastore, true)]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveDataDefinition, true)]
    class HromadneKopirovaniCenCwl : NrsCowley
    {
        /// <summary>
        /// Target organizations chosen in Init. _CheckOrganizace and HromadneKopirovaniCen both
        /// read them.
        /// </summary>
        private Int32Array _Cilove_organizace;

        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count == 0) Message.Error("Funkci lze spustit nad nejméně jedním záznamem.");

            OpenBrowseData data = new OpenBrowseData();
            data.TitleText = "Výběr cílové organizace";
            data.ClassNumber = 12;
            // Closing the dialog without choosing anything gives an empty array, and the next test
            // then stops the whole function.
            _Cilove_organizace = ModalWindows.OpenBrowse(data);
            // Parsed as (Count > 0) == false, that is, no target was selected.
            if (_Cilove_organizace.Count > 0 == false)
                Message.StopProcess();

            _CheckOrganizace();

        }
        /// <summary>
        /// All copies share one transaction, so they are completed together or not at all. For
        /// example, 3 selected price lists and 2 targets give 6 Duplicate/Update cycles.
        /// </summary>
        public void HromadneKopirovaniCen()
        {
            try
            {
                DbTransaction.Current.Begin();
                
                ZakazkovyCenikInst inst = (ZakazkovyCenikInst)NrsInstance.GetInstance(base.ClassNumber, base.FolderNumber);

                foreach (int item in RecordNumbers)
                {
                    foreach (int num in _Cilove_organizace)
                    {
                        inst.Duplicate(item);
                        // Only the customer relation differs from the source record; the rest of
                        // the duplicated data is kept.
                        inst.DataContainer.SetRelation(inst.Master, 0, "zakaznik", num);
                        inst.Update();
                    }
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // Outside a nested transaction the error is swallowed, and End runs without
                // SetComplete for the whole batch.
                if (DbTransaction.Current.IsNested) throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Runs two checks: duplicate items within the selection, then, for each target, existing
        /// price lists with the same item and differing currencies. Messages accumulate in one
        /// MessageContainer, which is raised as an error as soon as it holds anything.
        /// </summary>
        private void _CheckOrganizace()
        {

            if (_Cilove_organizace != null)
            {
                MessageContainer mc = new MessageContainer();



                // The duplicate check matters only when more than one record can be involved,
                // meaning several records are marked or all rows are selected.
                if (SelectedAllRows == true || RecordNumbers.Count > 1)
                {
                    // Groups the selected headers by item. A count above 1 means two selected
                    // price lists carry the same item, which would give every target two records
                    // with that item.
                    Datastore dsRecordCheck = VD.VD.SqlSelect_CreateDatastore("select count(polozka) pocet, MAX(polozka) polozka from lcs.zakazkovy_cenik_hlavicka_22 where cislo_subjektu in (" + Records() +") group by polozka");
                    dsRecordCheck.Retrieve();

                    int pocet;
                    foreach (System.Data.DataRow row in dsRecordCheck.Rows)
                    {
                        pocet = Noris.Srv.Datastore.GetItemInt32(row, "pocet");
                        // One message per duplicated item, showing the count and the item's
                        // reference looked up in class 22016.
                        if (pocet > 1) { mc.Add("Je označeno více záznamů (%0) se shodnou položkou %1.", pocet, Noris.Srv.SqlSelect.GetReference(Noris.Srv.Datastore.GetItemInt32(row, "polozka"), 22016)); }
                    }
                    if (mc.Count > 0)
                    {
                        mc.Add("Nelze uložit vice shodných záznamů.\r\n");
                        Message.Error(mc);
                    }
                }

                foreach (int item in _Cilove_organizace)
                {
                    // Counts the target's existing price lists whose item matches any selected
                    // price list. One hit is enough to stop, because the copy would create the
                    // same item and customer combination again.
                    string select = "select COUNT(*) from lcs.zakazkovy_cenik_hlavicka_22 where polozka in (select polozka from lcs.zakazkovy_cenik_hlavicka_22 where cislo_subjektu in (" + Records() + "))and zakaznik =" + Format.ToSql(item);
                    int pocet = SqlSelect.GetInt32(select);
                    if (pocet > 0)
                        Message.Error("Pro zákazníka %0 v pořadadči existuji %1 zaznam(y) se stejnou kombinaci položky a vybraného zákazníka", SqlSelect.GetName(item, 12), pocet);

                    // kontrola kodu mena
                    string stdCurrency = Format.ToSql( SystemConfig.CurrentInfo.MainCurrencyCode);



                    // For each selected price list, reads its current customer's currency code and
                    // the target's currency code. A missing lcs.org_odberatel row falls back to
                    // the system's main currency on either side.
                    select = "select zc.zakaznik, isnull(od.kod_meny," + stdCurrency + ") zdroj_mena, isnull(odcil.kod_meny," + stdCurrency + ") target_mena from lcs.zakazkovy_cenik_hlavicka_22 zc left outer join lcs.org_odberatel od on od.organizace = zc.zakaznik left outer join lcs.org_odberatel odcil on odcil.organizace  =" + Format.ToSql(item) + " where zc.cislo_subjektu in (" + Records()+")";
                    Datastore dsRecordCheck = VD.VD.SqlSelect_CreateDatastore(select);
                    dsRecordCheck.Retrieve();

                    foreach (System.Data.DataRow row in dsRecordCheck.Rows)
                    {
                        // A mismatch on any selected record adds one message naming that record's
                        // current customer.
                        if(Noris.Srv.Datastore.GetItemString(row, "zdroj_mena", SystemConfig.CurrentInfo.MainCurrencyCode).Equals(Noris.Srv.Datastore.GetItemString(row, "target_mena", SystemConfig.CurrentInfo.MainCurrencyCode)) == false)
                            mc.Add("Organizace %0 má odlišný kód měny než cílová organizace.\r\n", SqlSelect.GetName(Noris.Srv.Datastore.GetItemInt32(row, "zakaznik"), 12));
                    }
                    // Checked inside the target loop, so the first target with a currency mismatch
                    // stops the function.
                    if (mc.Count > 0)
                        Message.Error(mc);
                }
            }
        }

        /// <summary>
        /// Returns the text placed inside SQL IN (...). It is RecordNumbersSelect when all rows are
        /// selected and the literal list of record numbers otherwise.
        /// </summary>
        private string Records()
        {
            if (SelectedAllRows == true)
                return RecordNumbersSelect;

            return Format.ToSql(RecordNumbers);
        }
    }
}
