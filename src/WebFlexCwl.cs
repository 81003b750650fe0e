/*
 * Base for the WebFlex job functions: it loads the selected jobs, builds service URLs and reads
 * the XML replies. A derived function calls _GetData, then per row _ExistsProject or
 * _CheckWebflexId. It fills a _GetUrl template with its own placeholders and passes it to
 * _ReadXML, which returns the reply's projectID. Init sizes the progress bar to the number of
 * selected records.
 */
using System;
using System.Data;
using System.Net;
using System.Xml;
using ASOL.PlatformTools;
using Noris.Clients;
using Noris.Clients.Win.Components;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base.WinControls;
using Noris.Repo;
using Noris.Srv;
using static Noris.UI.DataForm;

namespace Noris.Cyvelin.Synebex
{
  public class WebFlexCwl : NrsCowley
  {
    /// <summary>
    /// Each code is a kod key in lcs.inet_konfig whose url column holds the address template with
    /// TEMP_ placeholders.
    /// </summary>
    protected const string _KodDocList = "WebflexGetDocumentList";
    protected const string _KodCreate = "WebflexCreateProject";
    protected const string _KodDelete = "WebflexDeleteProject";
    protected const string _KodDetail = "WebflexProjectDetails";
    protected const string _KodComplete = "WebflexCreateComplete";
    protected const string _KodUpdate = "WebflexCreateUpdate";
    
    protected override void Init(NrsCowley.InitEventArgs e)
    {
      Progress.Init(0, RecordNumbers.Count);
    }

    protected string _GetUrl(string urlKod)
    {
      string query = "select url from lcs.inet_konfig where kod = " + Format.ToSql(urlKod);
      string url = SqlSelect.GetString(query, String.Empty);
      if (String.IsNullOrEmpty(url)) Message.Error("GatSynebex000014", urlKod);
      
      // Credentials are looked up only when the template has a placeholder for them. login_id of
      // the current user becomes the user name and the exchange_address column supplies the
      // password.
      if (url.Contains("TEMP_USERNAME") || url.Contains("TEMP_PASSWORD"))
      {
        query = "select login_id, exchange_address from lcs.zamestnanci where cislo_subjektu = "
                + Format.ToSql(gCache.UserNumber);
        Datastore ds = VD.VD.SqlSelect_CreateDatastore(query);
        ds.Retrieve();
        string username = ds.GetItemString(0, "login_id", String.Empty);
        if (String.IsNullOrEmpty(username)) Message.Error("Uživatel nemá zadán login pro WebFlex.");
        string password = ds.GetItemString(0, "exchange_address", String.Empty);
        if (String.IsNullOrEmpty(password)) Message.Error("Uživatel nemá zadáno heslo pro WebFlex.");
        url = url.Replace("TEMP_USERNAME", username);
        url = url.Replace("TEMP_PASSWORD", password);
      }
      return url;
    }

    protected string _ReadXML(string url)
    {
      XmlTextReader xr = null;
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

      string ident = string.Empty;
      string response = string.Empty;

      bool lError = false;
      using (xr)
      while (!xr.EOF)
      {
        // MoveToContent skips whitespace and declarations, so only element names decide what is
        // read. An error element sets the flag, code yields the message text, and projectID yields
        // the return value.
        XmlNodeType nType = xr.MoveToContent();
        switch (nType)
        {
          case XmlNodeType.Element:
            switch (xr.Name)
              {
                case "error":
                  lError = true;
                  break;
                case "code":
                  response = Message.GetMessage(GlobalsIntern.GetWebflexMessage(xr.ReadString()));
                  break;
                case "projectID":
                  ident = xr.ReadString();
                  break;
              }
            break;
          case XmlNodeType.EndElement:
            break;
        }
        xr.Read();
      }

      // The error is raised only after the reply has been read completely, whatever order error
      // and code appear in.
      if (lError) Message.Error(response);

      return ident;
    }

    protected Datastore _GetData()
    {
      string query = @"select 
                       z.cislo_subjektu zakazka, 
                       z.dtp,
                       z.webflex_id,
                       z.c_tisku, 
                       org.nazev_subjektu zakaznik, 
                       z.reference_subjektu zakazka_refer,
                       vyrobek.reference_subjektu vyrobek_refer, 
                       lcs.nf_off_diakritika(vyrobek.nazev_subjektu) vyrobek_nazev,
                       template.nazev_subjektu template_nazev
                       from lcs.zakazky z 
                       join lcs.produkt_hlavicka vyrobek on z.vyrobek = vyrobek.cislo_subjektu
                       left outer join lcs.template_22 template on vyrobek.webflex_template = template.cislo_subjektu
                       left outer join lcs.organizace org on org.cislo_subjektu = z.zakaznik
                       where z.cislo_subjektu in (";
      // With all rows selected, RecordNumbersSelect goes into the in (...) clause; otherwise the
      // record list text does. The inner join on produkt_hlavicka drops jobs without a product,
      // while template and customer may be missing.
      if (SelectedAllRows) query += RecordNumbersSelect;
      else query += RecordNumbers.ToString();
      query += ")";
      Datastore ds = VD.VD.SqlSelect_RetrieveDatastore(query);
      return ds;
    }

    protected string _GetDescription(DataRow dr)
    {
      string description = Datastore.GetItemString(dr, "c_tisku", string.Empty);
      // Example: c_tisku "A12" and vyrobek_nazev "Box" give "A12 Box". With no c_tisku, the
      // product name alone is used.
      if (String.IsNullOrEmpty(description)) description = Datastore.GetItemString(dr, "vyrobek_nazev", string.Empty);
      else description = description + " " + Datastore.GetItemString(dr, "vyrobek_nazev", string.Empty);
      return description;
    }

    protected bool _ExistsProject(DataRow dr, out string webflexId)
    {
      // Returns true on every call and only copies webflex_id, defaulting to an empty string, so
      // callers test the id for emptiness themselves.
      bool lOK = true;
      webflexId = Datastore.GetItemString(dr, "webflex_id", string.Empty);
      return lOK;
    }

    protected void _CheckWebflexId(DataRow dr)
    {
      string webflexId = Datastore.GetItemString(dr, "webflex_id");
      // Reports warning GatSynebex000009 with the job reference and the attribute name when
      // webflex_id is empty.
      if (string.IsNullOrEmpty(webflexId))
      {
        string zakazkaRefer = Datastore.GetItemString(dr, "zakazka_refer");
        Message.Warning("GatSynebex000009", zakazkaRefer, Attributes.GetName(22017, "lcs.zakazky.webflex_id"));
      }
    }
  }
}
