/*
 * Lets the user pick an .xls or .xlsx file and copies it from the client to a server temp file. It
 * loads the file's first table with headers. For each row it finds the one job in the current
 * folder whose c_tisku equals the trimmed Jobno# cell. That job must have stav_fakturace "3", and
 * is then set to "1", saved and reported. An NrsException while handling one row skips that row,
 * and the remaining rows still run.
 */
using Noris.LCS.Base.WorkClasses;
using Noris.Srv;
using static Noris.Srv.DsExportImport;
using Noris.Cyvelin.VD;
using System;
using System.Data;
using System.IO;

namespace Noris.Cyvelin.Synebex
{
  public class ImportStavuFakturaceCwl : NrsCowley
  {
    public void ImportStavuFakturace()
    {
      string clientFile = "";
      var ds = Datastore.CreateDatastore("zdroj,int,pocet,decimal,cena,decimal,katalogove_cislo,int");
      #region Načtení z Excelu
      string[] fileNames = Noris.Srv.IOTunnel.File.OpenFileDialog(string.Empty, "(*.xls; *.xlsx)| *.xls; *.xlsx", 0, false, true, "Výběr importního souboru");
      // With no file chosen the process stops here.
      if (fileNames.Length != 0)
        clientFile = fileNames[0];
      else
        Message.StopProcess();
      var extension = Path.GetExtension(clientFile);
      // .xls in any letter case uses ExcelNet. Any other extension, .xlsx included, uses
      // ExcelNetExt.
      FileType fileType = ".xls".Equals(extension, StringComparison.OrdinalIgnoreCase) ? FileType.ExcelNet : FileType.ExcelNetExt;
      var tempFile = Noris.Srv.Files.GetTempFileName(Path.GetFileNameWithoutExtension(clientFile), extension, true, true);
      Noris.Srv.IOTunnel.File.TransferFileFromClient(tempFile, clientFile);
      #region Nacteni datových tabulek z excel souboru
      var excelSettings = new LoadExcelDataSettings(fileType)
      {
        DataSetName = "Excel tables",
        FullFileName = tempFile,
        WithHeaders = true
      };
      DataSet dataSet = DsExportImport.LoadDataSetFromXlsFile(excelSettings);
      if (dataSet.Tables.Count == 0)
        Noris.Srv.Message.Error("Nepovedlo se načíst data ze souboru '%0'. Zkontrolujte nastavení ODBC.", clientFile);
      var table = dataSet.Tables[0];
      // The header check and the row reads below both use the column Jobno#.
      if (!table.Columns.Contains("Jobno#"))
        Noris.Srv.Message.Error("Hlavička importního souboru neobsahuje sloupeček '%0'.", "Jobno.");
      #endregion
      #endregion
      int rowIndex = 0;
      foreach (DataRow row in table.Rows)
      {
        try
        {
          rowIndex++;
          string c_tisku = row["Jobno#"].ToString().Trim();
          string sql = "select cislo_subjektu from lcs.zakazky where cislo_poradace = " + Format.ToSql(this.FolderNumber) + " and c_tisku = " + Format.ToSql(c_tisku);
          Int32Array ia;
          var i = SqlSelect.GetInt32Array(sql, out ia);
          // Exactly one job is required. Zero or two matches produce the error for this row.
          if (i != 1)
            Message.Error("Nedodařilo se dohledat právě jednu zakázku s číslem tisku '%0'. Dohledáno %1 zákázek.", c_tisku, i);
          using (INrsInstance inst = NrsInstance.GetInstance(22017))
          {
            // ia[0] is the single matching job.
            inst.Retrieve(ia[0]);
            // Only a job currently at "3" may move to "1". Any other state produces the error for
            // this row.
            if (inst.Master.GetItemString(0, "stav_fakturace", "") != "3")
              Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, "Zakázka číslo %0 nemá Stav fakturace 'Ke kontrole'.", inst.RecordNumber);
            inst.Master.SetItem<string>(0, "stav_fakturace", "1");
            Message.InfoWithContext(inst.ClassNumber, inst.FolderNumber, inst.RecordNumber, "Zakázce číslo %0 byl Stav fakturace nastaven na hodnotu 'K fakturaci'.", inst.RecordNumber);
            inst.Update();
          }
        }
        catch (NrsException ex)
        {
          continue;
        }
      }
    }
  }
}
