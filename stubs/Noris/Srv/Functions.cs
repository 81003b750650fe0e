// Stand-in of the ERP platform (Helios Green / Noris), not the real one: the ERP's own functions
// that the module runs (archiving documents as PDF, printing PDF documents, recalculating invoices)
// and its record classes of accounting documents.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Noris.Clients;

namespace Noris.Srv
{
    /// <summary>Archives each record as a PDF document: a row of lcs.externi_soubor (class 1790) related by 22394 to it.</summary>
    public class ArchivaceDokladuCwl : NrsCowley
    {
        public void ArchivaceDokladu()
        {
            var doc = NrsInstance.GetInstance(1790);
            int template = Params.Columns.Contains("sablona") ? Params.GetItemInt32(0, "sablona", 0) : 0;
            foreach (int record in RecordNumbers)
            {
                doc.Reset();
                doc.Reference = SqlSelect.GetReference(record);
                string name = string.IsNullOrEmpty(doc.Reference) ? SqlSelect.GetName(record) : doc.Reference;
                doc.Master.SetItem(0, "nazev_souboru", (string.IsNullOrEmpty(name) ? record.ToString() : name) + ".pdf");
                doc.Master.SetItem(0, "obsah", Encoding.UTF8.GetBytes("%PDF " + PrintPages.Render(template, new[] { record })));
                doc.MasterRelations.AddRelation(22394, record, RelationSide.Left);
                doc.Update();
                ResultSet.Add(doc.RecordNumber);
            }
        }
    }

    /// <summary>Prints PDF documents on the printer the user names (a file each in the output folder).</summary>
    public class PrintPdfDocumentsCwl : NrsCowley
    {
        public void print_pdf_documents()
        {
            if (string.IsNullOrEmpty(Params.GetItemString(0, "printer", null)))
            {
                Noris.Clients.Client.Output.WriteLine("TISKÁRNA:");
                Params.SetItem(0, "printer", Noris.Clients.Client.ReadLine()?.Trim());
            }
            string printer = Params.GetItemString(0, "printer", "");
            ParamsOK = printer != "";
            if (!ParamsOK) return;
            foreach (int document in RecordNumbers)
            {
                var item = ExternalDocument.GetContent(document);
                string path = Path.Combine(Db.OutputFolder, "tisk-" + printer + "-" + item.Name);
                File.WriteAllBytes(path, item.Content);
                Noris.Clients.Client.Output.WriteLine("VYTIŠTĚNO: " + path);
            }
        }
    }

    /// <summary>Recalculates and saves each issued invoice.</summary>
    public class PrepocetDokladuCwl : NrsCowley
    {
        public void prepocet_dokladu()
        {
            var inst = NrsInstance.GetInstance(ClassNumber, FolderNumber);
            foreach (int record in RecordNumbers)
            {
                inst.Retrieve(record);
                ((Noris.LCS.PrimaryVATDocument.IPvdInst)inst).RecalcDocument();
                inst.Update();
            }
        }
    }

    public enum DbVolumeType { User, System }

    public class RelationInstanceId
    {
        public RelationInstanceId(int relation, RelationSide side, DbVolumeType volume) { Relation = relation; Side = side; }
        public int Relation { get; }
        public RelationSide Side { get; }
    }
}

namespace Noris.LCS.Accounting
{
    /// <summary>Internal accounting document (class 33): header and entries.</summary>
    public class InternalAccDocInst : Noris.Srv.NrsInstance { }
}
