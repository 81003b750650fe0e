/*
 * Reads the proofing state of each selected job from WebFlex and stores it on the job.
 * _GetStavKorektury settles the project id. _GetStavy downloads the document list and keeps the
 * approval state of every document in the "2. Korektura" folder. _GetStavKorekturyFromProject
 * turns the counts of those states into a one-letter state and a round number. _UpdateZakazka
 * writes the state, the round and, when known, the id to class 22017.
 */
using System.Data;
using System.Xml;
using ASOL.PlatformTools;
using Noris.Clients;
using Noris.Clients.Graphic;
using Noris.Clients.Layout.LcsForm;
using Noris.Clients.Win.Components.AsolDataGrid;
using Noris.Cyvelin.Clients.Win.Plugins;
using Noris.LCS.Base;
using Noris.LCS.Base.Managers;
using Noris.LCS.Base.WinControls;
using Noris.LCS.Clients.Plugins;
using Noris.Srv;
using static Noris.UI.DataForm;
using Noris.Srv.Client;
using Noris.Clients.Win.Components;
using Noris.Srv.Reporting;
using Noris.Clients.Search;
using Noris.Schedule;
using Noris.Srv.IO;
using ASOL.ScriptClientTools;
using System;
using System.Net;
using System.Xml;
using System.Xml.Schema;

namespace Noris.Cyvelin.Synebex
{
  public class SetStavKorekturyCwl: WebFlexCwl
  {
    public void SetStavKorektury()
    {
      Message.Error("Funkce na nastavení stavu korektury byla zrušena.");
      Datastore dsMaster = _GetData();
      for (int i = 0; i < dsMaster.RowCount(); i++)
      {
        try
        {
          Progress.DoProgressRelative(1);
          int zakazka = dsMaster.GetItemInt32(i, "zakazka");
          Message.InfoWithContext(0,0,zakazka,"Zahájeno jišťování stavu korektury z webflexu.");
          int koloKorektury;
          string webflexId;
          string stavKorektury = _GetStavKorektury(dsMaster.Rows[i], out koloKorektury, out webflexId);
          _UpdateZakazka(dsMaster.GetItemInt32(i, "zakazka"), stavKorektury, koloKorektury, webflexId);
        }
        catch (NrsException e)
        {
          if (DbTransaction.IsTransaction) throw;
        }
      }    
    }

    private string _GetStavKorektury(DataRow dr, out int koloKorektury, out string webflexId)
    {
      webflexId = Datastore.GetItemString(dr, "webflex_id", string.Empty);
      // An empty webflex_id is looked up again through _ExistsProject. If it is still empty, the
      // job gets state "N" and round 0 without contacting WebFlex.
      if (String.IsNullOrEmpty(webflexId))
      {
        _ExistsProject(dr, out webflexId);
      }
      
      string sReturn;
      if (String.IsNullOrEmpty(webflexId))
      {
        sReturn = "N";
        koloKorektury = 0;
      }
      else sReturn = _GetStavKorekturyFromProject(webflexId, out koloKorektury);
      return sReturn;
    }

    private string _GetStavKorekturyFromProject(string webflexId, out int koloKorektury)
    {
      const string sPredbezna = "00001_0000000001";
      const string sFinal = "00001_0000000002";
      const string sStorno = "00001_0000000003";

      string sResult = String.Empty;
      StringArray sa = _GetStavy(webflexId);

      int nPredbezna = 0;
      int nFinal = 0;
      int nStorno = 0;

      foreach (string stav in sa)
      {
        if(stav == sPredbezna) nPredbezna += 1;
        if(stav == sFinal) nFinal += 1;
        if(stav == sStorno) nStorno += 1;
      }

      // Worked cases: no matching state gives "Z". Predbezna, Predbezna, Final gives "C", since
      // nFinal is 1 and nStorno is 0. Two Predbezna alone give "M". One Storno with no Final gives
      // "S". Two Finals fall to error GatSynebex000016 with the three counts.
      if (nPredbezna == 0 && nFinal == 0 && nStorno == 0) sResult = "Z";
      else if (nFinal == 1 && nStorno ==0) sResult = "C";
      else if(nPredbezna > 0 && nFinal == 0 && nStorno == 0) sResult = "M";
      else if(nFinal == 0 && nStorno == 1) sResult = "S";
      else
      {
        Message.Error("GatSynebex000016", nFinal, nPredbezna, nStorno);
      }

      // The round is the preliminary count plus one, so two preliminary states give 3. An empty
      // list gives 0 rather than 1.
      koloKorektury = sa.Count == 0 ? 0 : nPredbezna + 1;
      return sResult;
    }


    private StringArray _GetStavy(string webflexId)
    {
      bool error = false;
      bool korektura = false;
      string stav = string.Empty;
      StringArray sa = new StringArray();
        
      string url = _GetUrl(_KodDocList);
      url = url.Replace("TEMP_ID", webflexId);
      url = url.Replace("TEMP_NAME", string.Empty);
      XmlTextReader xr = null;
      // SecurityProtocol is process-wide, so the previous value is kept and restored in finally
      // once the first Read has opened the URL.
      SecurityProtocolType prev = ServicePointManager.SecurityProtocol;
      try
      {
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;  //Zavedeno SSL - protokol vyžaduje TLS 1.2
        xr = new XmlTextReader(url);
        xr.DtdProcessing = DtdProcessing.Ignore;
        xr.Read();
      }
      catch
      {
        Message.Error("GatSynebex000013", url);
      }
      finally
      {
        ServicePointManager.SecurityProtocol = prev;
      }
      string response = string.Empty;

      XmlNodeType nType;
      using (xr)
      while (!xr.EOF)
      {
        nType = xr.MoveToContent();
        switch (nType)
        {
          case XmlNodeType.Element:
            switch (xr.Name)
            {
              case "error":
                error = true;
                break;
              case "code":
                response = Message.GetMessage(GlobalsIntern.GetWebflexMessage(xr.ReadString()));
                break;
              case "folder_name":
                korektura = xr.ReadString() == "2. Korektura";
                break;
              case "approval_info":
                stav = xr.ReadString();
                break;
            }
            break;
          case XmlNodeType.EndElement:
            switch (xr.Name)
            {
              case "document":
                // A document's state is collected at its closing tag, and only if its folder_name
                // matched. Both values are then reset so they never carry into the next document.
                if(korektura) sa.Add(stav);
                korektura = false;
                stav = String.Empty;
                break;
            }
            break;
        }
        xr.Read();
        
      }
      // The text comes from the code element mapped through GlobalsIntern.GetWebflexMessage. It is
      // raised only after the whole reply has been read.
      if (error) Message.Error(response);
      return sa;
    }

    private void _UpdateZakazka(int zakazka, string stavKorektury, int  koloKorektury, string webflexId)
    {
      using INrsInstance inst = NrsInstance.GetInstance(22017);
      inst.Retrieve(zakazka);
      // An empty id leaves the stored webflex_id untouched, while state and round are always
      // overwritten.
      if (!String.IsNullOrEmpty(webflexId)) inst.DataContainer.SetItem(inst.Master, 0, "webflex_id", webflexId);
      inst.DataContainer.SetItem(inst.Master, 0, "stav_korektury", stavKorektury);
      inst.DataContainer.SetItem(inst.Master, 0, "kolo_korektury", koloKorektury);
      inst.Update();
    }
  }
}
