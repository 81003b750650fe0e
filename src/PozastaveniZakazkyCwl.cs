/*
 * Moves each selected record from state VeVyrobe to Pozastaveno. Init reports an error for an
 * empty selection and sizes the progress bar to the record count. PozastaveniZakazky reuses one
 * ZakazkyInst instance: for each record it retrieves it, checks stav_zakazky against VeVyrobe,
 * sets Pozastaveno, updates and reports success.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Implementace COWLEY
    /// </summary>
    internal class PozastaveniZakazkyCwl : Noris.Srv.NrsCowley
    {
        #region Public
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count == 0)
                Message.Error("Funkci lze spouštět na jedním a více záznamy");
            Progress.Init(0, RecordNumbers.Count);
        }
        #endregion

        /// <summary>
        /// Pozastavuje zakázky
        /// </summary>
        public void PozastaveniZakazky()
        {
            ZakazkyInst instZakazky = (ZakazkyInst)NrsInstance.GetInstance(ClassNumber, FolderNumber);
            StavZakazky[] zakladniStavy = new StavZakazky[] { StavZakazky.VeVyrobe};

            // An NrsException for one record is caught, so the remaining records are still
            // processed. Progress advances by one per record either way.
            foreach(int zakazka in RecordNumbers) try
            {
                instZakazky.Retrieve(zakazka);
                ZakazkyInst.KontrolaPovolenychStavu(zakladniStavy, zakazka, instZakazky.Master.GetItemString(0, "stav_zakazky", String.Empty));
                instZakazky.SetStavZakazky(StavZakazky.Pozastaveno);
                instZakazky.Update();
                Message.InfoWithContext(ClassNumber, FolderNumber, zakazka, "Zakázka %0 pozastavena.", instZakazky.Master.GetItemString(0, "reference_subjektu", String.Empty));
            }
            catch (NrsException)
            { }
            finally
            { 
                Progress.DoProgressRelative(1);
            }
        }

    }
}
