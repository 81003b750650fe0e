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
                if (SqlSelect.GetClassNumber(record) == 0) Message.Error("Záznam %0 třídy %1 neexistuje.", record, ClassNumber);
                doc.Reset();
                doc.Reference = SqlSelect.GetReference(record);
                string name = string.IsNullOrEmpty(doc.Reference) ? SqlSelect.GetName(record) : doc.Reference;
                doc.Master.SetItem(0, "nazev_souboru", (string.IsNullOrEmpty(name) ? record.ToString() : name) + ".pdf");
                doc.Master.SetItem(0, "obsah", Encoding.UTF8.GetBytes("%PDF " + PrintPages.Render(template, new[] { record })));
                doc.MasterRelations.AddRelation(22394, record, RelationSide.Right);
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

    public enum DbVolumeType { User }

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

namespace Noris.Srv
{
    /// <summary>An accounting period: its name, number and dates (rows of lcs.obdobi).</summary>
    public class RecordPeriod
    {
        public int Number { get; internal set; }
        public DateTime From { get; internal set; }
        public DateTime To { get; internal set; }
    }

    /// <summary>The user's current periods: by default the one containing today.</summary>
    public static class Periods
    {
        static readonly System.Collections.Generic.Dictionary<string, RecordPeriod> _current = new();

        public static RecordPeriod GetPeriod(string name) => _current.TryGetValue(name, out var p) ? p : GetPeriod(name, Noris.LCS.Base.Globals.GetDate());

        public static RecordPeriod GetPeriod(string name, DateTime date)
        {
            var t = Db.Query("select cislo_obdobi, od, \"do\" from lcs.obdobi where druh=" + Format.ToSql(name) + " and od <= " + Format.ToSql(date) + " and \"do\" >= " + Format.ToSql(date.Date));
            if (t.Rows.Count == 0) throw Message.Fail("Pro datum " + date.ToString("d.M.yyyy") + " neexistuje období " + name + ".");
            return new RecordPeriod { Number = Convert.ToInt32(t.Rows[0][0]), From = (DateTime)t.Rows[0][1], To = (DateTime)t.Rows[0][2] };
        }

        public static int ComparePeriods(string name, RecordPeriod a, RecordPeriod b) => a.From.CompareTo(b.From);
        public static void SetPeriod(string name, RecordPeriod period) => _current[name] = period;
        internal static void Reset() => _current.Clear();
    }

    /// <summary>Posts internal accounting documents: a movement per entry (lcs.objekt_ucetnipohyb) in the current accounting period.</summary>
    public class ZauctovaniCwl : NrsCowley
    {
        public void zauctovani()
        {
            var doc = NrsInstance.GetInstance(ClassNumber);
            var period = Periods.GetPeriod("ucetni");
            foreach (int record in RecordNumbers)
            {
                doc.Retrieve(record);
                var date = doc.Master.GetItemDateTime(0, "datum_pripadu", DateTime.MinValue);
                if (date < period.From || date > period.To) Message.ErrorWithContext(ClassNumber, FolderNumber, record, "Datum případu není v aktuálním účetním období.");
                for (int i = 0; i < doc.Entries.Rows.Count; i++)
                    Db.Execute("insert into lcs.objekt_ucetnipohyb (cislo_subjektu, cislo_objektu, pripad, obchodni_pripad, pocetkc, utvar, ucet, strana) values (@d,@o,@p,@z,@c,@u,@a,@s)",
                        new System.Collections.Generic.Dictionary<string, object> { ["@d"] = record, ["@o"] = doc.Entries.GetItem(i, "cislo_objektu"), ["@p"] = doc.Entries.GetItem(i, "datum_pripadu") ?? date,
                            ["@z"] = doc.Entries.GetItem(i, "obchodni_pripad"), ["@c"] = doc.Entries.GetItem(i, "castka"), ["@u"] = doc.Entries.GetItem(i, "cislo_utvar"),
                            ["@a"] = doc.Entries.GetItem(i, "cislo_ucet"), ["@s"] = doc.Entries.GetItem(i, "strana") });
                Db.Execute("update lcs.interni_doklad_hlavicka set stav='Z' where cislo_subjektu=" + record);
                Message.InfoWithContext(ClassNumber, FolderNumber, record, "Doklad zaúčtován.");
            }
        }
    }

    public static class DataRowExtensions
    {
        public static int GetItemInt32(this System.Data.DataRow row, string column) => Datastore.GetItemInt32(row, column);
        public static int GetItemInt32(this System.Data.DataRow row, string column, int def) => Datastore.GetItemInt32(row, column, def);
        public static decimal GetItemDecimal(this System.Data.DataRow row, string column) => Datastore.GetItemDecimal(row, column);
        public static DateTime GetItemDateTime(this System.Data.DataRow row, string column, DateTime def) => Datastore.GetItemDateTime(row, column, def);
    }
}

namespace Noris.LCS.MIS
{
    using Noris.Srv;

    /// <summary>Issues an internal document from the cards: a line for each selected subject, which the extenders fill.</summary>
    public class KartyRRVystaveniIDCwl : NrsCowley
    {
        public class PridejSubjektPolozkaEventArgs : EventArgs
        {
            public int CisloTridy { get; internal set; }
            public int Subjekt { get; internal set; }
            public INrsInstance InstID { get; internal set; }
            public int Row { get; internal set; }
            public bool Podporovano { get; set; }
        }

        public event EventHandler<PridejSubjektPolozkaEventArgs> PridejSubjektPolozkaEvent;

        public void KartyRRVystaveniID()
        {
            var doc = NrsInstance.GetInstance(33);
            doc.Reset();
            doc.Master.SetItem(0, "datum_pripadu", Noris.LCS.Base.Globals.GetDate());
            foreach (int subject in RecordNumbers)
            {
                var e = new PridejSubjektPolozkaEventArgs { CisloTridy = SqlSelect.GetClassNumber(subject), Subjekt = subject, InstID = doc, Row = doc.NewEntry() };
                PridejSubjektPolozkaEvent?.Invoke(this, e);
                if (!e.Podporovano) Message.WarningWithContext(e.CisloTridy, 0, subject, "Subjekt této třídy nelze na doklad přidat.");
            }
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The client's session: the pages it shows by their ids.</summary>
    public static class Current
    {
        public static SessionPages Session { get; } = new SessionPages();
        public static System.Globalization.CultureInfo UserCulture() => System.Globalization.CultureInfo.GetCultureInfo("cs-CZ");

        public class SessionPages
        {
            internal readonly System.Collections.Generic.Dictionary<string, NrsDynamicPage> Pages = new();
            public object GetDynamicPage(string pageId) => pageId != null && Pages.TryGetValue(pageId, out var p) ? p : null;
        }
    }

    /// <summary>An input window: edits the value of one column of a form (Value); Canceled unless confirmed.</summary>
    public class NrsInputWindow : NrsDynamicPage
    {
        public object Value { get; set; }
        public bool Canceled { get; set; } = true;
        public event OnClosingEventHandler OnClosingEvent;
        public virtual bool CheckValue() => true;
        public virtual void PreInitDynamicPage(PreInitDynamicPageEventArgs e) { }
        internal void Closing() => OnClosingEvent?.Invoke(this, new OnClosingEventArgs());
    }

    public class PreInitDynamicPageEventArgs : EventArgs
    {
        public Noris.UI.Window.WindowStyles WindowStyle { get; set; }
        public string TitleText { get; set; }
    }
}

namespace Noris.UI.Window
{
    public enum WindowStyles { Dialog }
}
