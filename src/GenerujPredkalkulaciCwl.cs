/*
 * For each selected order, builds a new precalculation record of class 22005 in the folder named
 * by the configuration item "poradac_predkalkulaci". The header gets the customer, the order
 * number, the order name and the colour count from the order's product. Billable evidence rows of
 * the order become its entries. Totals are recalculated and the record is saved, and then its
 * number is written back into the order's "predkalkulace" relation. Every order is handled in its
 * own transaction. The order instance is created once and re-read for each record, while a fresh
 * precalculation instance is fetched per order.
 */
using Noris.Cyvelin.VD;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(Assignments = "lcs.zakazky")]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveDataDefinition, true)]
    [NrsCowleyOption(NrsCowleyOptions.MustHaveAssignmentToDatastore, true)]
    internal class GenerujPredkalkulaciCwl : NrsCowley
    {
        public void generuj_predkalkulaci()
        {
            // The instance comes from the class and folder of the selected records and is reused
            // through Retrieve on each pass of the loop.
            ZakazkyInst zakazkaInst = (ZakazkyInst)NrsInstance.GetInstance(RecordNumbersClassNumber, FolderNumber);

            for (int i = 0; i < RecordNumbers.Count; i++)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    zakazkaInst.Retrieve(RecordNumbers[i]);

                    // A non-zero value is the relation written at the end of a previous run, so an
                    // order can get only one precalculation.
                    int predkalkulace = zakazkaInst.Master.GetItemInt32(0, "predkalkulace", 0);
                    if (predkalkulace > 0) Message.Error("Předkalkulace již existuje!");
                    // A value of 0 means no folder is configured, and creating the instance would
                    // have no target folder.
                    int poradacPredkalkulaci = zakazkaInst.Configuration.GetItem<int>("poradac_predkalkulaci", 0);

                    if (poradacPredkalkulaci == 0) Message.Error("V konfiguraci není zadán pořadač předkalkulací!");
                    PredkalkulaceInst predkalkulaceInst = (PredkalkulaceInst)NrsInstance.GetInstance(22005, poradacPredkalkulaci);
                    predkalkulaceInst.Reset();

                    // Read as int? so that an order without a customer passes null rather than 0.
                    predkalkulaceInst.DataContainer.SetRelation(predkalkulaceInst.Master, 0, "zakaznik", zakazkaInst.Master.GetItem<int?>(0, "zakaznik"));
                    // A missing order number becomes an empty string.
                    predkalkulaceInst.Master.SetItem(0, "objednavka", zakazkaInst.Master.GetItemString(0, "c_objednavky", string.Empty));
                    
                    predkalkulaceInst.DataContainer.SetItem(predkalkulaceInst.Master, 0, "nazev_subjektu", zakazkaInst.Name);

                    // kopírování barev z výrobku do předkalkulace
                    int pocet_barev = SqlSelect.GetInt32("select pocet_barev from lcs.zakazky z join lcs.produkt_hlavicka p on z.vyrobek = p.cislo_subjektu where z.cislo_subjektu =" + Format.ToSql(RecordNumbers[i]), 0);
                    // A value of 0 means the order has no product or the product has no colour
                    // count, and then the new record's default stays.
                    if (pocet_barev > 0)
                        predkalkulaceInst.Master.SetItem(0, "pocet_barev", pocet_barev);

                    // Only evidence rows of this order whose item header has fakturovat = 'A' are
                    // taken, ordered by workplace so that entries are created grouped by
                    // workplace.
                    Datastore ds = VD.VD.SqlSelect_CreateDatastore("SELECT e.pracoviste pracoviste, e.polozka polozka, e.fakturacni_podminka podminka, e.sirka sirka , e.delka delka, e.mnozstvi mnozstvi, e.pocet pocet " +
                     " FROM lcs.evidence e " +
                     " JOIN lcs.polozky_hlavicka ph ON ph.cislo_subjektu=e.polozka " +
                     " WHERE ph.fakturovat ='A' and e.zakazka =" + Format.ToSql(RecordNumbers[i]) +
                     " ORDER BY " +
                     " e.pracoviste");

                    int rowCount = ds.Retrieve();
                    for (int j = 0; j < rowCount; j++)
                    {
                        // Each datastore row becomes exactly one new entry. The nullable reads
                        // pass database nulls through instead of turning them into zeros.
                        int entryRow = predkalkulaceInst.NewEntry();
                        predkalkulaceInst.DataContainer.SetRelation(predkalkulaceInst.Entries, entryRow, "pracoviste", ds.GetItem<int?>(j, "pracoviste"));
                        predkalkulaceInst.DataContainer.SetRelation(predkalkulaceInst.Entries, entryRow, "polozka", ds.GetItem<int?>(j, "polozka"));
                        predkalkulaceInst.DataContainer.SetItem(predkalkulaceInst.Entries, entryRow, "sirka", ds.GetItem<decimal?>(j, "sirka"));
                        predkalkulaceInst.DataContainer.SetItem(predkalkulaceInst.Entries, entryRow, "delka", ds.GetItem<decimal?>(j, "delka"));
                        predkalkulaceInst.DataContainer.SetItem(predkalkulaceInst.Entries, entryRow, "mnozstvi", ds.GetItem<decimal?>(j, "mnozstvi"));
                        predkalkulaceInst.DataContainer.SetItem(predkalkulaceInst.Entries, entryRow, "pocet", ds.GetItem<decimal?>(j, "pocet"));
                    }

                    // Runs after all entries exist and before Update, so the saved header totals
                    // include every copied row.
                    predkalkulaceInst.f_prepocet_ceny_celkem();
                    predkalkulaceInst.Update();

                    // The precalculation is saved first, and its RecordNumber is then stored on
                    // the order and saved in the same transaction. This is the value the check
                    // above reads on a later run.
                    zakazkaInst.DataContainer.SetRelation(zakazkaInst.Master, 0, "predkalkulace", predkalkulaceInst.RecordNumber);
                    zakazkaInst.Update();

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // Rethrown only inside an outer transaction; otherwise the failed order is
                    // skipped and the loop continues.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }
    }
}
