// Stand-in of the ERP platform (Helios Green / Noris), not the real one: helpers of the platform
// libraries (Xal, the payroll period, the print feature of record classes, the store cache).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;

namespace Xal
{
    public delegate void DsGroupEventHandler(DsGroupVisitor.DsGroupEventArgs e);

    /// <summary>Walks a datastore's rows in groups of equal values of a column (sorted by it, then by the further columns).</summary>
    public class DsGroupVisitor
    {
        public class DsGroupEventArgs : EventArgs
        {
            public DataView View { get; internal set; }
            public int StartGroup { get; internal set; }
            public int EndGroup { get; internal set; }
        }

        readonly DataView _view;
        readonly DsGroupEventHandler _handler;
        readonly string _column;

        public DsGroupVisitor(DataTable table, DsGroupEventHandler handler, string column, params string[] sortColumns)
        {
            _view = new DataView(table) { Sort = string.Join(",", new[] { column }.Concat(sortColumns)) };
            _handler = handler;
            _column = column;
        }

        public void Grouping()
        {
            for (int start = 0; start < _view.Count;)
            {
                int end = start;
                while (end + 1 < _view.Count && Equals(_view[end + 1][_column], _view[start][_column])) end++;
                _handler(new DsGroupEventArgs { View = _view, StartGroup = start, EndGroup = end });
                start = end + 1;
            }
        }
    }
}

namespace Noris.LCS.HumanResources
{
    public static class Globals
    {
        /// <summary>The payroll period (a setting of the start): its month.</summary>
        public static DateTime PaymentPeriod { get; set; } = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    }
}

namespace Noris.Stores
{
    public static class Manager
    {
        /// <summary>The stand-in reads every store from the database: nothing is cached.</summary>
        public static void ResetStores(string store) { }
    }
}

namespace Noris.Srv
{
    public class PrintRecordArgs
    {
        public Int32Array RecordNumbers { get; set; } = new Int32Array();
    }

    /// <summary>The print feature of a record class: the client's print command calls it for the printed records.</summary>
    public class NrsPrintRecordFeature
    {
        public virtual void SetPrintNumber(PrintRecordArgs pra) { }
        public virtual bool WantDoAll => false;
    }
}

namespace Noris.Srv
{
    public class ExternalDocumentItem
    {
        public string Name { get; internal set; }
        public byte[] Content { get; internal set; }
    }

    /// <summary>Documents kept as rows of lcs.externi_soubor with their content.</summary>
    public partial class ExternalDocument
    {
        public static ExternalDocumentItem GetContent(int document)
        {
            var t = Db.Query("select nazev_souboru, obsah from lcs.externi_soubor where cislo_subjektu=" + document);
            if (t.Rows.Count == 0) Message.Error("Dokument %0 neexistuje.", document);
            return new ExternalDocumentItem { Name = t.Rows[0][0] as string, Content = t.Rows[0][1] as byte[] ?? Array.Empty<byte>() };
        }
    }
}

namespace Noris.Repo
{
    /// <summary>The registered functions.</summary>
    public static class Functions
    {
        public class Info
        {
            public int ClassNumber { get; internal set; }
            public string Action { get; internal set; }
            public bool HasParameters { get; internal set; }
        }

        public static Info GetInfo(int functionNumber)
        {
            var f = Noris.Srv.Repository.Function(functionNumber) ?? throw Noris.Srv.Message.Fail("Funkce " + functionNumber + " není registrována.");
            return new Info { ClassNumber = f.ClassNumber, Action = f.Action, HasParameters = !string.IsNullOrEmpty(f.Parameters) };
        }

        public static string GetAction(int functionNumber) => Noris.Srv.Repository.Function(functionNumber)?.Action;
        public static string GetName(int functionNumber) => Noris.Srv.Repository.Function(functionNumber)?.Name;
    }
}

namespace Noris.LCS.PrimaryVATDocument
{
    /// <summary>A primary VAT document (the issued invoice).</summary>
    public interface IPvdInst : IDisposable { void RecalcDocument(); }
}

namespace Noris.LCS.Invoice
{
    public interface ICreditNoteOutInst { void RecalcDocument(); }

    /// <summary>Stand-in of the ERP's invoicing documents: entries with base, VAT rate and total; the document's totals.</summary>
    public class InvoiceDocumentInst : NrsInstance, Noris.LCS.PrimaryVATDocument.IPvdInst
    {
        protected override void ResetAfter(ResetEventArgs e)
        {
            Master.SetItem(0, "datum_porizeni", Noris.LCS.Base.Globals.GetDate());
            Master.SetItem(0, "datum_duzp", Noris.LCS.Base.Globals.GetDate());
        }

        /// <summary>Line base = count × unit price (in the currency where the document has one), VAT, line total; the document's totals.</summary>
        public void RecalcDocument()
        {
            decimal zaklad = 0, celkem = 0;
            string unit = Master.GetItemString(0, "switch_mena", "N") == "A" ? "cena_jedn_mena" : "cena_jedn";
            for (int i = 0; i < Entries.Rows.Count; i++)
            {
                if (!Entries.IsNull(i, unit)) Entries.SetItem(i, "cena_zaklad", Entries.GetItemDecimal(i, "pocet", 1m) * Entries.GetItemDecimal(i, unit, 0m));
                decimal z = Math.Round(Entries.GetItemDecimal(i, "cena_zaklad", 0m), 2);
                decimal c = z + Math.Round(z * Entries.GetItemDecimal(i, "sazba_dph", 0m) / 100m, 2);
                Entries.SetItem(i, "cena_zaklad", z);
                Entries.SetItem(i, "cena_celkem", c);
                zaklad += z;
                celkem += c;
            }
            Master.SetItem(0, "castka_zaklad", zaklad);
            Master.SetItem(0, "castka_celkem", celkem);
        }
    }

    /// <summary>Issued credit note (class 70).</summary>
    public class CreditNoteOutInst : InvoiceDocumentInst, ICreditNoteOutInst { }
}

namespace Noris.Kernel
{
    public class OpenBrowseData
    {
        public int ClassNumber { get; set; }
        public string TitleText { get; set; }
        public int TemplateNumber { get; set; }
        public bool MultiSelect { get; set; } = true;
        public BigFilter BigFilter { get; set; } = new BigFilter();
    }
}

namespace Noris.Base
{
    public enum RelationType { Child = 7 }
}

namespace Noris.Srv
{
    public enum NrsDialogResultType { OK, Cancel }
}

namespace Noris.Server.UI
{
    public interface IBrowsePageDP
    {
        BrowsePageDP.PageParams Params { get; }
        BrowsePageDP.BrowseControl Browse { get; }
    }

    /// <summary>A browse page: shows the records of the class under the filter (with a template, one line per
    /// entry) and takes the chosen numbers on the console; an empty line cancels.</summary>
    public class BrowsePageDP : NrsDynamicPage, IBrowsePageDP
    {
        public class DialogResultData { public NrsDialogResultType Click { get; internal set; } = NrsDialogResultType.Cancel; }
        public class PageParams { public DialogResultData DialogResult { get; } = new DialogResultData(); }

        public class BrowseControl
        {
            internal Int32Array Selected = new Int32Array();
            internal DataTable Rows;
            public int TemplateNumber { get; internal set; }
            public Int32Array GetSelectedObjectNumbers() => Selected;
            public DataRow[] GetSelectedRows() => Rows == null ? new DataRow[0] : Rows.Rows.Cast<DataRow>().Where(r => Selected.Contains(Convert.ToInt32(r[0]))).ToArray();
        }

        readonly Noris.Kernel.OpenBrowseData _data;
        public PageParams Params { get; } = new PageParams();
        public BrowseControl Browse { get; } = new BrowseControl();

        BrowsePageDP(Noris.Kernel.OpenBrowseData data) { _data = data; Browse.TemplateNumber = data.TemplateNumber; }

        public static NrsDynamicPage Create(Noris.Kernel.OpenBrowseData data, bool modal) => new BrowsePageDP(data);

        public override void OpenDialog()
        {
            var cls = Repository.Class(_data.ClassNumber);
            Noris.Clients.Client.Output.WriteLine("VÝBĚR: " + cls.Name);
            Browse.Rows = Noris.Clients.PageForm.PrintBrowse(cls, _data.BigFilter ?? new BigFilter(), _data.TemplateNumber > 0 && cls.EntriesTable != null);
            if (Browse.Rows.Rows.Count == 0) return;
            string line = Noris.Clients.Client.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(line)) return;
            Browse.Selected = new Int32Array(line.Split(',').Select(int.Parse));
            Params.DialogResult.Click = NrsDialogResultType.OK;
        }
    }
}
