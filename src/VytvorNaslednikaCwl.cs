/*
 * Creates a successor of the one selected record in class ProduktInst.CisloTridy and links it back
 * to the source by relation. For class 22228, Init lets the user pick a destination folder and
 * stores it in UserData. VytvorNaslednika then copies the source into a fresh instance there and
 * opens its form. For other classes it duplicates the record into the cowley's folder instead.
 */
using Noris.Srv;
using Noris.UI;
using System.Data;

namespace Noris.Cyvelin.Synebex
{
    public class VytvorNaslednikaCwl : NrsCowley
    {
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (!(RecordNumbers.Count == 1)) DataContainer.Message.Error("Musí být vybrán právě jeden záznam.");
            // Class 22228: browses folders (class 9) limited to ProduktInst's class. Exactly one
            // must be chosen, and its number is kept as DestFolderNumber.
            if (ClassNumber == 22228)
            {
                Kernel.OpenBrowseData browseData = new Kernel.OpenBrowseData();
                browseData.ClassNumber = 9;
                browseData.BigFilter.AddFilterExpression(0, "lcs.poradace.cislo_tridy", "lcs.poradace.cislo_tridy =" + Format.ToSql(ProduktInst.CisloTridy));
                browseData.MultiSelect = false;
                Int32Array aSelected = ModalWindows.OpenBrowse(browseData);
                if (!(aSelected.Count == 1)) DataContainer.Message.Error("GatSynebex000025");
                UserData.Add("DestFolderNumber", aSelected[0]);
            }
        }
        public void VytvorNaslednika()
        {
            // Loads the selected record itself when the cowley supplies no instance.
            INrsInstance instance = base.Instance;
            if (instance is null)
            {
                instance = NrsInstance.GetInstance(ProduktInst.CisloTridy);
                instance.Retrieve(RecordNumbers[0]);
            }
            // Without a stored DestFolderNumber (any class other than 22228) the cowley's own
            // folder is used.
            INrsInstance inst = NrsInstance.GetInstance(ProduktInst.CisloTridy, UserData.GetInt32("DestFolderNumber", base.FolderNumber));
            int senVztahu;
            if (ClassNumber == 22228)
            {
                // Class 22228 sources are TelnevexInst, copied by TransformInstance into the reset
                // target and given the source's name. Other sources are ProduktInst and are
                // duplicated. Each supplies the successor relation number via GetVztahNaslednika.
                TransformInstanceParams transformParams = new TransformInstanceParams(TransformInstanceMode.CopyAll, new StringArray("pachatel"), null, null, null);
                inst.Reset();
                instance.TransformInstance(inst, transformParams);
                inst.Name = instance.Name;
                senVztahu = ((TelnevexInst)instance).GetVztahNaslednika();
            }
            else
            {
                inst.Duplicate(instance.RecordNumber);
                senVztahu = ((ProduktInst)instance).GetVztahNaslednika();
            }
            // The successor is linked to the source on the left side before saving, so the
            // relation is stored together with the new record.
            inst.MasterRelations.AddRelation(senVztahu, instance.RecordNumber, RelationSide.Left);
            inst.Update();
            // Class 22228 closes the parent page and opens the new record's form; otherwise the
            // source instance reloads the new record. Either way the new record number is returned
            // in ResultSet.
            if (ClassNumber == 22228)
            {
                object dynamicPage = Current.Session.GetDynamicPage(ParentPageID);
                ((FormPageDP)dynamicPage).Close();
                dynamicPage = FormPageDP.GetFormPageDP(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, -1);
                ((FormPageDP)dynamicPage).Open();
            }
            else instance.Retrieve(inst.RecordNumber);
            ResultSet.Add(inst.RecordNumber);
        }
    }
}
