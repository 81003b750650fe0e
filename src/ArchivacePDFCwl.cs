/*
 * Archives PDFs in batches, either for class 22017 records or, for any other class, for
 * issued-invoice headers. Init picks the function (22773 for class 22017, 22473 otherwise) and its
 * implicit parameter set. It prefers a set bound to the current folder and falls back to a
 * class-wide one. ArchivacePDF reads each record's template (sablona) through its customer, groups
 * the records by that template, and runs the function once per group. _FunctionAndParams is set in
 * Init and read for every group, so Init must run first.
 */
using Noris.LCS.Base.WorkClasses;
using Noris.Repo;
using static Noris.Repo.Functions;
using Noris.Srv;
using Xal;
using Noris.Cyvelin.VD;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Synebex
{
  class ArchivacePDFCwl : NrsCowley
  {
    /// <summary>
    /// Key is the function info, and Value is the id of its implicit parameter set.
    /// </summary>
    private KeyValuePair<Info, int> _FunctionAndParams;

    protected override void Init(InitEventArgs e)
    {
      var functionId = ClassNumber == 22017 ? 22773 : 22473;
      var ds = VD.VD.SqlSelect_CreateDatastore($@"SELECT ip.* FROM lcs.noris_implicit_functions_params ip left outer join lcs.noris_functions_params p on p.cislo_nonsubjektu  = ip.parametry_funkci WHERE kategorie_nebo_uzivatel  = 'K' and isnull(kategorie,0)= 2 and params_function_number = {Format.ToSql(functionId)} and trida = {Format.ToSql(ClassNumber)}");
      if (ds.Retrieve() > 0)
      {
        // Folder-level candidates: rows with trida_nebo_poradac "P" whose poradac equals the
        // current folder.
        var rows = ds.AsEnumerable().Where(par => Datastore.GetItemString(par, "trida_nebo_poradac") == "P" && Datastore.GetItemInt32(par, "poradac") == FolderNumber);
        // Class-level candidates, rows marked "T" with poradac 0, are used only when no
        // folder-level row exists.
        if (rows.Count() == 0)
          rows = ds.AsEnumerable().Where(par => Datastore.GetItemString(par, "trida_nebo_poradac") == "T" && Datastore.GetItemInt32(par, "poradac") == 0);
        // Exactly one candidate is needed. Two folder rows, or no row of either kind, lead to the
        // error message instead of a choice.
        if (rows.Count() == 1)
        {
          var params_id = rows.Select(item => Datastore.GetItemInt32(item, "parametry_funkci")).First();
          _FunctionAndParams = new KeyValuePair<Info, int>(Repo.Functions.GetInfo(functionId), params_id);
        }
        else
          Message.Error("GatSynebex000027", functionId);
      }
      else
        Message.Error("GatSynebex000027", functionId);
    }

    public void ArchivacePDF()
    {
      if (RecordNumbers.Count > 0)
      {
        Datastore ds = null;
        // Both queries return cislo_subjektu and sablona. The template comes through left joins,
        // so a record without a customer still appears, with a null sablona.
        if (ClassNumber == 22017)
          ds = VD.VD.SqlSelect_CreateDatastore($"select zk.cislo_subjektu,ku.pdf_dodaci_list as sablona  from lcs.zakazky zk left outer join lcs.zakaznik ku on ku.organizace  = zk.zakaznik where zk.cislo_subjektu in({_GetRecords()})");
        else
          ds = VD.VD.SqlSelect_CreateDatastore($"select fv.cislo_subjektu, ku.pdf_faktura_vydana as sablona from lcs.faktura_vydana_hlavicka fv\r\nleft outer join lcs.zakazky z on z.cislo_subjektu = fv.obchodni_pripad\r\nleft outer join lcs.zakaznik ku on ku.organizace = z.zakaznik where fv.cislo_subjektu in({_GetRecords()})");
        if (ds != null && ds.Retrieve() > 0)
        {
          // The visitor hands each group of rows with the same sablona to _ArchivujPodleSablony,
          // as the range StartGroup to EndGroup.
          var grouping = new DsGroupVisitor(ds, new DsGroupEventHandler(_ArchivujPodleSablony), "sablona");
          grouping.Grouping();
        }
      }
      else
        Message.Info("Nebyl vybrán žádný záznam ke zpracování.");
    }

    private void _ArchivujPodleSablony(DsGroupVisitor.DsGroupEventArgs arg)
    {
      // The template is read from the group's first row, since every row of a group shares it.
      var sablona = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sablona");
      var classArray = new Int32Array();
      // The bounds are inclusive. For example, StartGroup 2 and EndGroup 4 collect three record
      // numbers.
      for (var i = arg.StartGroup; i <= arg.EndGroup; i++)
        classArray.Add(Datastore.GetItemInt32(arg.View[i].Row, "cislo_subjektu"));
      NrsCowley cowley = (NrsCowley)NrsCowley.GetCowley(_FunctionAndParams.Key.ClassNumber, _FunctionAndParams.Key.Action, FolderNumber, true);
      cowley.Initialize(classArray, this);
      // Stored parameters are imported only if the function takes parameters and a set id was
      // found. Within that, sablona overrides the imported value only when it is positive.
      if (_FunctionAndParams.Key.HasParameters && _FunctionAndParams.Value > 0)
      {
        var parameters = NrsCowley.FunctionImplicitParams.GetParameters(_FunctionAndParams.Value);
        NrsCowley.FunctionImplicitParams.ImportData(cowley.DataContainer, parameters);
        if (sablona > 0)
          cowley.Params.SetItem<int>(0, "sablona", sablona);
      }
      cowley.ParamsOK = true;
      cowley.Run();
    }

    /// <summary>
    /// Returns text placed inside in(...): either the select for all rows or an SQL list of the
    /// chosen record numbers.
    /// </summary>
    private string _GetRecords()
    {
      if (SelectedAllRows)
        return RecordNumbersSelect;
      return Format.ToSql(RecordNumbers);
    }
  }
}
