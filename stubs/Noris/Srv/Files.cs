// Stand-in of the ERP platform (Helios Green / Noris), not the real one: files between the client
// and the server (the console client asks for paths), Excel import (ExcelDataReader), the print
// renderer and the e-mail dialog (both write what they were asked for into the output folder).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Noris.Clients;

namespace Noris.Srv
{
    /// <summary>Files on the client: the console client asks for the paths.</summary>
    public static class IOTunnel
    {
        /// <summary>Programs started on the user's side: the console client prints what it would open.</summary>
        public static class Process
        {
            public static void Start(string fileName) => Noris.Clients.Client.Output.WriteLine("OTEVŘÍT: " + fileName);
        }

        public static class File
        {
            /// <summary>Asks for the path of a file to open; an empty answer chooses none.</summary>
            public static string[] OpenFileDialog(string initialDirectory, string filter, int filterIndex, bool multiSelect, bool checkExists, string title)
            {
                Noris.Clients.Client.Output.WriteLine("SOUBOR: " + title + " " + filter);
                string line = Noris.Clients.Client.ReadLine()?.Trim();
                return string.IsNullOrEmpty(line) ? new string[0] : new[] { line };
            }

            public static void TransferFileFromClient(string serverPath, string clientPath) => System.IO.File.Copy(clientPath, serverPath, true);
            public static byte[] Read(string path) => System.IO.File.ReadAllBytes(path);
            public static void Create(string path) => System.IO.File.WriteAllText(path, "");
            public static void Write(string path, Encoding encoding, string text) => System.IO.File.WriteAllText(path, text, encoding);
        }

        public static class Directory
        {
            public static string GetTempDirectory() => Files.TempPath;

            /// <summary>Asks for a folder; an empty answer keeps the offered one.</summary>
            public static string FolderBrowserDialog(string title, string selected)
            {
                Noris.Clients.Client.Output.WriteLine("SLOŽKA: " + title + " [" + selected + "]");
                string line = Noris.Clients.Client.ReadLine()?.Trim();
                return string.IsNullOrEmpty(line) ? selected : line;
            }
        }
    }

    public static class Files
    {
        /// <summary>The server's temporary files: a folder in the database's output folder.</summary>
        internal static string TempPath => System.IO.Directory.CreateDirectory(Path.Combine(Db.OutputFolder, "tmp")).FullName;
        public static string GetTempFileName(string name, string extension) => GetTempFileName(name, extension, true, true);
        public static string GetTempFileName(string name, string extension, bool unique, bool delete) =>
            Path.Combine(TempPath, name + (unique ? "~" + Guid.NewGuid().ToString("N").Substring(0, 8) : "") + (extension.StartsWith(".") ? extension : "." + extension));
    }

    public static class Directories
    {
        public static string GetTempDirectory(string name, bool unique, bool create)
        {
            string dir = Path.Combine(Files.TempPath, name);
            if (create) System.IO.Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>Excel import: the first sheet's rows, the first row the headers ('.' in a header reads as '#', as ODBC has it).</summary>
    public static class DsExportImport
    {
        public enum FileType { ExcelNet, ExcelNetExt }

        public class LoadExcelDataSettings
        {
            public LoadExcelDataSettings(FileType type) { Type = type; }
            public FileType Type { get; }
            public string DataSetName { get; set; }
            public string FullFileName { get; set; }
            public bool WithHeaders { get; set; }
        }

        public static DataSet LoadDataSetFromXlsFile(LoadExcelDataSettings settings)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var set = new DataSet(settings.DataSetName);
            using var stream = System.IO.File.OpenRead(settings.FullFileName);
            using var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream);
            var table = set.Tables.Add(reader.Name);
            bool header = settings.WithHeaders;
            while (reader.Read())
            {
                var values = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i)).ToArray();
                if (header)
                {
                    foreach (var v in values) table.Columns.Add(Convert.ToString(v)?.Replace('.', '#'), typeof(object));
                    header = false;
                    continue;
                }
                while (table.Columns.Count < values.Length) table.Columns.Add("F" + (table.Columns.Count + 1), typeof(object));
                table.Rows.Add(values.Select(v => v ?? DBNull.Value).ToArray());
            }
            return set;
        }
    }

    /// <summary>The print renderer: a printed or saved page writes a text file of the template's records.</summary>
    public static class PrintPages
    {
        public class PrintPagesArgs
        {
            public enum ActionType { Print, SaveAs }
            public enum ActiveSideType { Server, FirstAndSecondSide }
            public enum FileSaveAsType { Pdf }

            public PrintPagesArgs(int template) { Template = template; }
            public int Template { get; }
            public Int32Array RecordNumbers { get; set; } = new Int32Array();
            public string PrinterName { get; set; }
            public int Copies { get; set; } = 1;
            public ActionType Action { get; set; }
            public ActiveSideType ActiveSide { get; set; }
            public FileSaveAsType ExportType { get; set; }
            public string ExportPath { get; set; }
            public bool DirectPrint { get; set; }
        }

        public static void PrintTemplate(PrintPagesArgs args, bool wait)
        {
            string path = args.Action == PrintPagesArgs.ActionType.SaveAs ? args.ExportPath
                : Path.Combine(Db.OutputFolder, "tisk-" + args.Template + "-" + string.Join("_", args.RecordNumbers) + "-" + args.PrinterName + ".txt");
            System.IO.File.WriteAllText(path, Render(args.Template, args.RecordNumbers));
            Noris.Clients.Client.Output.WriteLine((args.Action == PrintPagesArgs.ActionType.SaveAs ? "ULOŽENO: " : "VYTIŠTĚNO: ") + path);
        }

        /// <summary>The page's text: the template and the records' references and names.</summary>
        public static string Render(int template, IEnumerable<int> records) =>
            "sestava " + template + "\n" + string.Concat(records.Select(r => r + " " + SqlSelect.GetReference(r) + " " + SqlSelect.GetName(r) + "\n"));
    }

    public partial class ExternalDocument
    {
        public enum DocumentLocationType { AsIs }

        /// <summary>The document's content in a temporary file named after it.</summary>
        public static string GetTempCopy(int document, DocumentLocationType location)
        {
            var item = GetContent(document);
            string path = Files.GetTempFileName(Path.GetFileNameWithoutExtension(item.Name), Path.GetExtension(item.Name));
            System.IO.File.WriteAllBytes(path, item.Content);
            return path;
        }
    }
}

namespace Noris.Srv.Integration
{
    public enum MailRecipientType { To, BlindCopy }

    public class MailRecipient
    {
        public MailRecipient(string name, string address, MailRecipientType type) { Name = name; Address = address; Type = type; }
        public string Name { get; }
        public string Address { get; }
        public MailRecipientType Type { get; }
        public string GetNameAndAddress() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
    }
}

namespace Noris.Kernel.Browse
{
    using Noris.Srv.Integration;

    /// <summary>The e-mail dialog: RunDialog writes the message it was given into the output folder.</summary>
    public class CommunicatorCowley : IDisposable
    {
        public enum Location { InDialog }
        public class CommunicatorProperties { public bool CloseOnSend, WriteToAuditlog, SendCopyToSender; }
        public class Mail
        {
            public bool IsTextHtml, AddHegAttachments, DeliveryConfirmation, SendSeparately;
            public string SenderAddress, Subject, Text;
        }

        readonly List<MailRecipient> _recipients = new List<MailRecipient>();
        readonly List<string> _attachments = new List<string>();
        public CommunicatorProperties Properties { get; } = new CommunicatorProperties();
        public Mail MailMessage { get; } = new Mail();

        public static CommunicatorCowley GetCommunicator(int classNumber, int folderNumber, bool inner) => new CommunicatorCowley();
        public void Initialize(Noris.Srv.Int32Array records, object caller) { }
        public void AddRecipients(List<MailRecipient> recipients, bool clear) { if (clear) _recipients.Clear(); _recipients.AddRange(recipients); }
        public void AddAttachment(string file, Location location) => _attachments.Add(file);

        public void RunDialog()
        {
            string path = Path.Combine(Noris.Srv.Db.OutputFolder, "email-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt");
            var text = new StringBuilder();
            text.AppendLine("Od: " + MailMessage.SenderAddress);
            foreach (var r in _recipients) text.AppendLine((r.Type == MailRecipientType.BlindCopy ? "Skrytá kopie: " : "Komu: ") + r.GetNameAndAddress());
            text.AppendLine("Předmět: " + MailMessage.Subject);
            foreach (var a in _attachments) text.AppendLine("Příloha: " + Path.GetFileName(a));
            text.AppendLine().Append(MailMessage.Text);
            File.WriteAllText(path, text.ToString());
            Noris.Clients.Client.Output.WriteLine("E-MAIL: " + path);
        }

        public void Dispose() { }
    }
}
