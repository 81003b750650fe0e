/*
 * For each selected organization, creates a record of class 22031 linked to it through the
 * "organizace" relation, skipping any organization that already has a row in lcs.zakaznik. One
 * instance is obtained up front and reset for every record. Each record runs in its own
 * transaction, so an NrsException on one record lets the loop go on to the next unless the
 * transaction is nested.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    [ForDataType(Assignments = "lcs.organizace")]
    class CreateZakaznikaCwl : NrsCowley
    {
        public void create_zakaznika()
        {
            NrsInstance inst = NrsInstance.GetInstance(22031, Repo.Classes.GetClassFirstFolder(22031));

            foreach (int item in RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    // The default argument makes the lookup return 0 when no row matches, so any
                    // positive number means a customer record already exists for this
                    // organization.
                    int zakaznikCislo = SqlSelect.GetInt32("SELECT top 1 cislo_nonsubjektu FROM lcs.zakaznik WHERE organizace=" + Format.ToSql(item), 0);
                  
                    if (zakaznikCislo > 0) Message.ErrorWithContext(ClassNumber, FolderNumber, item, "Organizace již má vytvořen záznam zákazníka.");
                    
                    // vytvoření zákazníka z organizace
                    inst.Reset();
                    inst.DataContainer.SetRelation(inst.Master, 0, "organizace", item);
                    inst.Update();

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // Inside an outer transaction the error is rethrown so the caller decides;
                    // otherwise it is swallowed and End is reached without SetComplete.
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
