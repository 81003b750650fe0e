/*
 * Sets or clears the new price and its date on selected order price-list items. CheckParams
 * validates the parameters before anything runs. An empty date means clearing, which needs every
 * item to have a date already. Otherwise no item may have a date yet, a method must be chosen, and
 * for "N" and "P" all affected price lists must share one currency. NastaveniNoveCeny groups the
 * item rows by price-list header and calls _UpravDoklad once per header, each in its own
 * transaction. Errors are collected in mc and reported together at the end.
 */
using System;
using Noris.LCS.Base;
using Noris.Srv;
using Xal;
using static Noris.UI.DataForm;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(Assignments = "lcs.zakazkovy_cenik_polozka_22")]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveAssignmentToDatastore, true)]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveDataDefinition, true)]
    [NrsCowleyContext(NrsCowleyContextOptions.MultipleRecord, false)]
    class NastaveniNoveCenyCwl : NrsCowley
    {
        /// <summary>
        /// Created anew in NastaveniNoveCeny and filled by _UpravDoklad with messages from failed
        /// headers.
        /// </summary>
        private MessageContainer mc;
        /// <summary>
        /// Shared with _UpravDoklad, which retrieves each header into it, edits the entries and
        /// saves it.
        /// </summary>
        private ZakazkovyCenikInst CenikInst;

        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count == 0)
                Message.Error("Vybrané ceníky neobsahují žádné položky, nad kterými lze spustit funkci");
        }

        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "zpusob_nastaveni":
                    // These codes drive _UpravDoklad: N sets the parameter prices, P adds them to
                    // the current prices and V multiplies the current prices by them.
                    e.CodeTable.AddCodeTableItem("N", "Nastavit", true);
                    e.CodeTable.AddCodeTableItem("P", "Přičíst", true);
                    e.CodeTable.AddCodeTableItem("V", "Vynásobit", true);
                    break;
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            int count;

            DateTime datum = Params.GetItemDateTime(0, "datum_nove_ceny", DateTime.MinValue);
            string zpusob_nastaveni = Params.GetItemString(0, "zpusob_nastaveni", string.Empty);

            // DateTime.MinValue stands for an empty date parameter and selects clearing mode.
            if (datum == DateTime.MinValue)
            {
                // Clearing requires every selected item to already have a date, so any null date
                // rejects the run.
                count = SqlSelect.GetInt32("SELECT COUNT(*) FROM lcs.zakazkovy_cenik_polozka_22 where datum_nove_ceny is null and cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")");
                if (count != 0)
                    Message.Error("Nekteré z položek nemají vyplněno datum nové ceny!");
            }
            else
            {
                // Setting requires that no selected item has a date yet, so existing new prices
                // are never overwritten.
                count = SqlSelect.GetInt32("SELECT COUNT(*) FROM lcs.zakazkovy_cenik_polozka_22 where datum_nove_ceny is not null and cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")");
                if (count != 0)
                    Message.Error("Některá z položek má již vyplněno datum nové ceny!");

                if (string.IsNullOrEmpty(zpusob_nastaveni))
                    Message.Error("Vyberte způsob nastavení");

                // The currency check runs only for N and P, which use the parameter amounts as
                // they are; V skips it.
                if (zpusob_nastaveni.Equals("N") || zpusob_nastaveni.Equals("P"))
                {
                    StringArray kodMeny;
                    // GROUP BY returns one row per distinct currency code, so a count above 1
                    // means mixed currencies. A header without an lcs.org_odberatel row yields a
                    // null code, which forms its own group.
                    count = SqlSelect.GetStringArray("SELECT kod_meny FROM lcs.zakazkovy_cenik_hlavicka_22 zch left outer join lcs.org_odberatel org_od on org_od.organizace = zch.zakaznik WHERE zch.cislo_subjektu in" +
                                                     "(SELECT cislo_subjektu FROM lcs.zakazkovy_cenik_polozka_22 WHERE cislo_objektu in (" + Format.ToSql(RecordNumbers) +
                                                     ")) GROUP BY kod_meny", out kodMeny);

                    if (count > 1)
                        Message.Error("Funkci nelze spustit nad položkami ceniků, jejichž organizace mají různé kódy měn!");
                }
            }
        }

        public void NastaveniNoveCeny()
        {
            mc = new MessageContainer();

            CenikInst = (ZakazkovyCenikInst)NrsInstance.GetInstance(base.ClassNumber, base.FolderNumber);

            string sqlSelect = "SELECT * FROM lcs.zakazkovy_cenik_polozka_22 WHERE cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")";

            Datastore ds = VD.VD.SqlSelect_CreateDatastore(sqlSelect);
            ds.Retrieve();
            // Calls _UpravDoklad once per group of rows sharing cislo_subjektu, passing the
            // group's start and end rows.
            DsGroupVisitor visitor = new DsGroupVisitor(ds,
                                                         new DsGroupEventHandler(_UpravDoklad),
                                                         "cislo_subjektu",
                                                         "cislo_objektu");
            visitor.Grouping();

            // Raised only after every group has been tried, so headers that succeeded stay saved
            // even when others failed.
            if (mc.Count > 0)
                Message.Error(mc);
        }

        private void _UpravDoklad(DsGroupVisitor.DsGroupEventArgs e)
        {
            try
            {
                DbTransaction.Current.Begin();

                int index;
                // All rows of a group share the header number, so the first row supplies it.
                int cisloSubjektu = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "cislo_subjektu", 0);
                if (cisloSubjektu == 0)
                    Message.Error("Chybné číslo subjektu zakázkového ceníku");

                CenikInst.Retrieve(cisloSubjektu);

                // The parameters are read again for every group. A missing amount is 0 for the P
                // and V calculations below.
                DateTime date = Params.GetItemDateTime(0, "datum_nove_ceny", DateTime.MinValue);
                string type = Params.GetItemString(0, "zpusob_nastaveni", string.Empty);
                decimal nova_cena_merna = Params.GetItemDecimal(0, "nova_cena_merna", 0);
                decimal nova_cena_kusova = Params.GetItemDecimal(0, "nova_cena_kusova", 0);
                for (int row = e.StartGroup; row <= e.EndGroup; row++)
                {
                    System.Data.DataRow drow = e.View[row].Row;
                    // Locates the entry in the retrieved header that matches this item row by
                    // cislo_objektu.
                    index = CenikInst.Entries.Find("cislo_objektu=" + Datastore.GetItemInt32(drow, "cislo_objektu").ToString());

                    // Clearing only nulls the date and leaves any new prices in place.
                    if(date == DateTime.MinValue) // nastavit null
                    {
                        CenikInst.DataContainer.SetItem(CenikInst.Entries, index, "datum_nove_ceny", DBNull.Value);
                    }
                    else
                    if (type.Equals("N")) // nastavit hodnotu
                    {
                        CenikInst.DataContainer.SetItem(CenikInst.Entries, index, "datum_nove_ceny", date);
                        // Read as decimal? so that an empty parameter stores null rather than 0.
                        CenikInst.DataContainer.SetItem(CenikInst.Entries, index, "nova_cena_kusova", Params.GetItem<decimal?>(0, "nova_cena_kusova"));
                        CenikInst.DataContainer.SetItem(CenikInst.Entries, index, "nova_cena_merna", Params.GetItem<decimal?>(0, "nova_cena_merna"));
                    }
                    else
                    {
                        CenikInst.DataContainer.SetItem(CenikInst.Entries, index, "datum_nove_ceny", date);
                        // P and V start from the current prices, with 0 when empty. For example, a
                        // piece price of 100 with a parameter of 5 gives 105 under P and 500 under
                        // V, and under V an empty parameter gives 0.
                        decimal cena_kusova = CenikInst.Entries.GetItemDecimal(index, "cena_kusova", 0);
                        decimal cena_merna = CenikInst.Entries.GetItemDecimal(index, "cena_merna", 0);

                        if (type.Equals("P"))
                        {
                            CenikInst.Entries.SetItem<decimal>(index, "nova_cena_kusova", cena_kusova + nova_cena_kusova);      
                            CenikInst.Entries.SetItem<decimal>(index, "nova_cena_merna", cena_merna + nova_cena_merna);
                        }
                        else if (type.Equals("V"))
                        {
                            CenikInst.Entries.SetItem<decimal>(index, "nova_cena_kusova", cena_kusova * nova_cena_kusova);
                            CenikInst.Entries.SetItem<decimal>(index, "nova_cena_merna", cena_merna * nova_cena_merna);
                        }

                    }
                }

                // One save per header covers all of its edited entries in this group's
                // transaction.
                CenikInst.Update();

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException ex)
            {
                // Inside an outer transaction the error is rethrown. Otherwise it is recorded in
                // mc and the next header is processed.
                if (DbTransaction.Current.IsNested) throw;
                mc.Add(ex.Message);
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}
