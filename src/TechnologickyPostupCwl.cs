/*
 * With exactly one order selected, checks whether the order has operations. If it has none, asks
 * whether to generate a procedure. It then opens the DPTechPostup page for the first selected
 * record.
 */
using LCS.Repo;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DynPage;

namespace Noris.Cyvelin.Synebex
{
    class TechnologickyPostupCwl:NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count == 1)
            {
                int zakazka = RecordNumbers[0];

                if (!GenerujPostupCwl.ExistsOperace(zakazka))
                {
                    ModalWindows.AskData ad = new ModalWindows.AskData();
                    ad.ButtonType = ModalWindows.ButtonTypes.YesNo;
                    ad.Text = "Zakázka nemá definovanou žádnou operaci postupu. Vygenerovat nový postup?";
                    int res = ModalWindows.Ask(ad);

                    if (res == 0)
                    {
                        // Runs GenerujPostup with ParamsOK set and through Run, not through
                        // RunDialog.
                        INrsCowley generujPostup = GetCowley(ClassNumber, "GenerujPostup", SqlSelect.GetFolderNumber(zakazka), true);
                        generujPostup.Initialize(zakazka, this);
                        generujPostup.ParamsOK = true;
                        generujPostup.Run();
                    }
                }
            }
            else
                Message.Error("Funkci lze spouštět nad právě jedním záznamem!");

            // The page opens whether or not generation was chosen.
            DPTechPostup techPostup = new DPTechPostup(RecordNumbers[0]);
            techPostup.OpenDialog();
        }

        public void TechnologickyPostup()
        {
        }
    }
}
