/*
 * Sends the PDF documents linked to the selected records by e-mail. SendPDFs does the collecting:
 * it finds the single customer, chooses the relation that selects the contact persons, archives
 * records that have no linked document yet, copies each linked document to a temp file, and may
 * print an extra PDF attachment. It leaves the file paths, recipients and blind-copy address in
 * fields. Done then reads those fields and opens an interactive mail dialog, so SendPDFs must run
 * before Done for the mail to have any content.
 */
using Noris.Srv;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;
using Noris.Kernel.Browse;
using System.IO;
using System;
using System.Linq;

namespace Noris.Cyvelin.Synebex
{
    internal class SendPDFCommunicatorCwl : NrsCowley
    {
        /// <summary>
        /// Full paths of the temp copies and of the printed attachment. SendPDFs fills it and Done
        /// attaches it, skipping empty entries.
        /// </summary>
        private StringArray _Files = new StringArray();
        /// <summary>
        /// Replaced through the out parameter at the end of SendPDFs with the distinct e-mail
        /// addresses of the contact persons.
        /// </summary>
        private StringArray _Prijemci = new StringArray();
        /// <summary>
        /// Set in each branch of SendPDFs. Done adds it as a blind-copy recipient without checking
        /// it.
        /// </summary>
        private string _BlindCopy = "";

        public void SendPDFs()
        {
            string sql;
            int idCommunicator;
            int idZakaznik;
            string fieldPriloha;
            int Prima;

            // The 22017 branch takes the customer from lcs.zakazky. The other branch takes it from
            // lcs.faktura_vydana_hlavicka and also picks the relation number from the invoice
            // type.
            if (this.ClassNumber == 22017)
            {
                sql = $"select distinct zakaznik from lcs.zakazky where cislo_subjektu in ({_Records()})";
                Datastore dsZakaznici = Noris.Cyvelin.VD.VD.SqlSelect_CreateDatastore(sql);
                // More than one distinct row means the selection spans several customers. The
                // customer is read from row 0 in either case.
                if (dsZakaznici.Retrieve() > 1) Message.Error("Vybrané záznamy jsou pro různé zákazníky!");
                idZakaznik = dsZakaznici.GetItemInt32(0, "zakaznik");
                idCommunicator = 23364;
                _BlindCopy = "dl@company.example";
            }
            else
            {
                sql = $"select distinct organizace from lcs.faktura_vydana_hlavicka where cislo_subjektu in ({_Records()})";
                Datastore dsZakaznici = Noris.Cyvelin.VD.VD.SqlSelect_CreateDatastore(sql);
                if (dsZakaznici.Retrieve() > 1) Message.Error("Vybrané záznamy jsou pro různé zákazníky!");
                idZakaznik = dsZakaznici.GetItemInt32(0, "organizace");
                // The CASE maps a set obchodni_pripad to 1 and a null one to 0. A selection that
                // mixes both kinds yields two rows and triggers the message.
                sql = $"select distinct case when obchodni_pripad is null then 0 else 1 end zakazka from lcs.faktura_vydana_hlavicka where cislo_subjektu in ({_Records()})";
                dsZakaznici = Noris.Cyvelin.VD.VD.SqlSelect_CreateDatastore(sql);
                if (dsZakaznici.Retrieve() > 1) Message.Error("Vybrané záznamy jsou různého typu: obchodní x výrobní.");
                int typFaktury = dsZakaznici.GetItemInt32(0, "zakazka");

                // Type 0 gives 23363 and type 1 gives 23362. The chosen value is later used as
                // cislo_vztahu when the contact persons' e-mail addresses are looked up.
                if (typFaktury == 0) idCommunicator = 23363;
                else idCommunicator = 23362;

                _BlindCopy = "fv@company.example";

                // Poslani PDF archivistovi
                sql = $"select distinct s.cislo_subjektu from lcs.subjekty s left outer join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu  = s.cislo_subjektu and vs.cislo_vztahu  = 22394 where vs.cislo_subjektu is null and s.cislo_subjektu in ({_Records()})";
                // Picks the selected subjects that have no 22394 relation, which is the same
                // relation the per-record document lookup reads. Only these are handed to the
                // archiving step.
                Int32Array recordsSubj;
                if (SqlSelect.GetInt32Array(sql, out recordsSubj) > 0)
                {
                    // The ArchivacePDF cowley runs for the same class and folder with this one as
                    // its parent. It runs before the loop below looks up the documents.
                    INrsCowley archivace = GetCowley(this.ClassNumber, "ArchivacePDF", this.FolderNumber, true);
                    archivace.Initialize(recordsSubj, this);
                    archivace.ParamsOK = true;
                    archivace.Run();
                }
            }

            fieldPriloha = this.ClassNumber == 22017 ? "priloha_dodacich_listu" : "priloha_faktur_vydanych";

            // Takes the highest value of the chosen field over the customer's rows, or 0 when
            // there is none. Zero means no attachment is printed.
            Prima = SqlSelect.GetInt32("select max(" + fieldPriloha + ") from lcs.zakaznik where organizace =" + Format.ToSql(idZakaznik), 0);

            Int32Array zakazkyTisk = new Int32Array();
            // For 22017 the attachment covers the selected records themselves. Otherwise the loop
            // below collects orders from the invoice items.
            if (this.ClassNumber == 22017) zakazkyTisk = this.RecordNumbers; // pro dodací listy se příloha tiskne za vybrané zakázky

            // Holds the document numbers already attached, so a document shared by several records
            // is attached only once.
            Int32Array processedRecords = new Int32Array();
            for (int i = 0; i < this.RecordNumbers.Count; i++)
            {
                int record = this.RecordNumbers[i];

                if (this.ClassNumber == 22017)
                {
                    // The document is then searched for the record in the dodaci_list attribute,
                    // not for the selected record. A zero value gets an error message with the
                    // selected record as context.
                    record = SqlSelect.GetAttributeInt32(22017, this.RecordNumbers[i], "dodaci_list", Repo.Classes.AttributeTypes.Puvodni);
                    if (record == 0) Message.ErrorWithContext(0, 0, this.RecordNumbers[i], "Zakázka nemá navázán dodací list.");
                }
                else
                {
                    // doplnit zakazky do tisku prilohy
                    Int32Array zakazky;
                    // Adds the distinct obchodni_pripad values of this invoice's items. Duplicates
                    // across invoices are removed before printing.
                    if (SqlSelect.GetInt32Array("select distinct obchodni_pripad from lcs.faktura_vydana_polozka where obchodni_pripad is not null and cislo_subjektu = " + Format.ToSql(this.RecordNumbers[i]), out zakazky) > 0)
                        zakazkyTisk.AddRange(zakazky);
                }

                // Among the documents linked through relation 22394, takes the highest-numbered
                // one. The result is 0 when none is linked.
                int doc = SqlSelect.GetInt32("select top 1 cislo_subjektu as dokument from lcs.vztahysubjektu where cislo_vztahu  = 22394 and cislo_vztaz_subjektu =" + Format.ToSql(record) + " order by cislo_subjektu desc", 0);
                if (doc > 0)
                {
                    if (!processedRecords.Contains(doc))
                    {
                        processedRecords.Add(doc);
                        string tempFile = ExternalDocument.GetTempCopy(doc, ExternalDocument.DocumentLocationType.AsIs);
                        string fileName = Path.GetFileNameWithoutExtension(tempFile);
                        // Drops everything from the first tilde onward, so "FV12~3.pdf" becomes
                        // "FV12.pdf". A tilde at position 0 fails the > 0 test, and the name is
                        // left unchanged.
                        if (fileName.IndexOf("~") > 0)
                        {
                            int idx = fileName.IndexOf("~");
                            fileName = fileName.Substring(0, idx);
                            string tempFile2 = Path.Combine(Path.GetDirectoryName(tempFile), fileName + Path.GetExtension(tempFile));
                            if (!this._Files.Contains(tempFile2)) // dokument stejného jména už je přiložen: tento si nechá své jméno
                            {
                                // A stale file with the shortened name, not one already attached,
                                // has its attributes reset to Normal and is deleted, because
                                // File.Move throws when the target exists.
                                if (File.Exists(tempFile2))
                                {
                                    File.SetAttributes(tempFile2, FileAttributes.Normal);
                                    File.Delete(tempFile2);
                                }
                                File.Move(tempFile, tempFile2);
                                tempFile = tempFile2;
                            }
                        }
                        this._Files.Add(tempFile);
                    }
                }
                else Message.ErrorWithContext(0, 0, record, "K záznamu se nedohledal PDF dokument.");
            }

            // Prints only when the customer has a template number and at least one order was
            // collected.
            if (Prima > 0 && zakazkyTisk.Count > 0)
            {
                // vytisknout prilohu
                zakazkyTisk.RemoveDuplicity();
                // After removing duplicates and sorting, element 0 is the lowest record number,
                // and its reference names the attachment file.
                zakazkyTisk.Sort();
                string tempFileName = "Priloha_" + Noris.Srv.SqlSelect.GetReference(zakazkyTisk[0]);
                string pdfExportPath = Noris.Srv.Files.GetTempFileName(tempFileName + "", "pdf");
                Globals.RemoveFileOnServer(pdfExportPath);

                // The template Prima is exported as PDF to pdfExportPath for all collected orders,
                // printing both the first and the second side.
                Noris.Srv.PrintPages.PrintPagesArgs ppa = new Noris.Srv.PrintPages.PrintPagesArgs(Prima);
                ppa.RecordNumbers = new Int32Array(zakazkyTisk);
                ppa.Action = Noris.Srv.PrintPages.PrintPagesArgs.ActionType.SaveAs;
                ppa.ExportType = Noris.Srv.PrintPages.PrintPagesArgs.FileSaveAsType.Pdf;
                ppa.ActiveSide = Noris.Srv.PrintPages.PrintPagesArgs.ActiveSideType.FirstAndSecondSide;
                ppa.ExportPath = pdfExportPath;
                Noris.Srv.PrintPages.PrintTemplate(ppa, true);
                this._Files.Add(pdfExportPath);
            }

            // Reads the e-mails of contact persons linked to the customer through the chosen
            // relation. The LIKE pattern '_%@_%' requires at least one character before and after
            // the @.
            SqlSelect.GetStringArray("select distinct kos.e_mail from lcs.kontaktni_osoby kos join lcs.vztahysubjektu vs on vs.cislo_vztahu = " + Format.ToSql(idCommunicator) + " and vs.cislo_vztaz_subjektu = kos.cislo_subjektu " +
                                     "where kos.e_mail like '_%@_%' and vs.cislo_subjektu=" + Format.ToSql(idZakaznik), out _Prijemci);
        }

        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Rejects an empty selection by message code before SendPDFs runs.
            if (this.RecordNumbers.Count == 0)
                Message.Error("GatSynebex000029");
        }

        protected override void Done(NrsCowley.DoneEventArgs e)
        {
            // Only an interactive run opens the dialog. Otherwise the collected files are not sent
            // from here.
            if (this.Interactive)
            {
                // Requires at least one non-empty path. A list holding only empty strings does not
                // open the dialog.
                if (this._Files.Length > 0 && _Files.Any(i => !string.IsNullOrEmpty(i)))
                {
                    // The using block disposes the communicator after the dialog returns.
                    using (CommunicatorCowley comm = CommunicatorCowley.GetCommunicator(this.ClassNumber, GetFolderNumber(), false))
                    {
                        // Initialized with no records. Recipients and attachments are supplied by
                        // hand below.
                        comm.Initialize(new Int32Array(), this);
                        comm.Properties.CloseOnSend = true;
                        comm.Properties.WriteToAuditlog = true;
                        comm.Properties.SendCopyToSender = false;

                        string userName = gCache.UserName;
                        string emailAddress = SqlSelect.GetCurrentUserEmailAddress();
                        comm.MailMessage.IsTextHtml = false;
                        // The sender is built from the current user's name and e-mail address and
                        // formatted as name plus address.
                        Noris.Srv.Integration.MailRecipient sender = new Noris.Srv.Integration.MailRecipient(userName, emailAddress, Noris.Srv.Integration.MailRecipientType.To);
                        comm.MailMessage.SenderAddress = sender.GetNameAndAddress();
                        comm.MailMessage.AddHegAttachments = true;
                        comm.MailMessage.DeliveryConfirmation = false;
                        comm.MailMessage.SendSeparately = false;
                        comm.MailMessage.Subject = this.ClassNumber == 22017 ? "Dodací listy" : "Faktury vydané";

                        // prijemci emailu
                        System.Collections.Generic.List<Noris.Srv.Integration.MailRecipient> mailingListRecipients = new System.Collections.Generic.List<Noris.Srv.Integration.MailRecipient>();
                        foreach (string email in this._Prijemci)
                        {
                            mailingListRecipients.Add(new Noris.Srv.Integration.MailRecipient("", email, Noris.Srv.Integration.MailRecipientType.To));
                        }
                        // Blind Copy
                        mailingListRecipients.Add(new Noris.Srv.Integration.MailRecipient("", this._BlindCopy, Noris.Srv.Integration.MailRecipientType.BlindCopy));

                        comm.AddRecipients(mailingListRecipients, true);

                        // soubory k odeslani
                        foreach (string file in this._Files)
                        {
                            if (!string.IsNullOrEmpty(file))
                                comm.AddAttachment(file, CommunicatorCowley.Location.InDialog);
                        }

                        // A plain-text body with CRLF line breaks, since IsTextHtml is false. Only
                        // the document word depends on the class.
                        comm.MailMessage.Text = "Dobrý den \r\n\r\n" +
                                                $"v příloze Vám zasíláme {(this.ClassNumber == 22017 ? "dodací list(y)" : "fakturu(y)")}\r\n\r\n" +
                                                "S pozdravem,\r\n\r\n\r\n" +
                                                "ekonomické oddělení\r\n\r\n" +
                                                "SYNEBEX, s.r.o.\r\n" +
                                                "Ukázková 1\r\n" +
                                                "10000 Vzorov\r\n\r\n" +
                                                "+420 555 000 014 - fakturace\r\n" +
                                                "+420 555 000 013 - účetní\r\n" +
                                                "+420 555 000 012 - ekonom\r\n" +
                                                "+420 555 000 001 - recepce\r\n\r\n";

                        // Shows the prepared mail to the user instead of sending it at once.
                        // CloseOnSend closes the dialog after sending.
                        comm.RunDialog();
                    }
                }
            }
        }

        /// <summary>
        /// When all rows are selected, RecordNumbersSelect is spliced into the IN (...) clause as
        /// it is. Otherwise the explicit record numbers are formatted as a SQL list.
        /// </summary>
        private string _Records()
        {
            if (SelectedAllRows) return RecordNumbersSelect;
            else return Format.ToSql(RecordNumbers);
        }
    }
}
