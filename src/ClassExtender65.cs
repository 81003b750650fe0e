/*
 * Class extender with two handlers. On relation 1130, inserting a link to a class 12 record adds
 * relation 1346 to the record found through relation 124, and clearing the link removes every 1346
 * relation. After each update of the invoice, the database due date is recalculated from
 * datum_duzp. This happens when the invoice organization's uda_organizace row has
 * splatnost_nastaveni "A" and the invoice stav is "0".
 */
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Synebex
{
  class ClassExtender65 : INrsClassExtender
  {
    WeakReference<NrsInstance> _InstWeakReference;
    NrsInstance _Inst
    {
      get
      {
        NrsInstance inst;
        return _InstWeakReference.TryGetTarget(out inst) ? inst : null;
      }
    }

    public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
    {
      NrsInstance inst = sender as NrsInstance;
      if (inst != null)
      {
        _InstWeakReference = new WeakReference<NrsInstance>(inst);
        _Inst.RelationChangedAfterEvent += _Inst_RelationChangedAfterEvent;
        _Inst.UpdateAfterEvent += _UpdateAfterEvent;
      }
    }

    private void _Inst_RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
    {
      switch (e.RelationData.RelationNumber)
      {
        case 1130: //Vztah na třídě Dodací podmínky a třídě Faktura vydaná hlavička
          if (e.InsertMode)
          {
            var parentCls = SqlSelect.GetClassNumber(e.NewValue);
            if (parentCls == 12)
            {
              // Relation 1346 is added only when exactly one record is found on side 1. Zero or
              // several found records add nothing.
              if (SqlSelect.GetRecordsForRelation(124, e.NewValue, RelationSide.Side1, out Int32Array parent) == 1)
              {
                _Inst.MasterRelations.AddRelation(1346, parent[0], RelationSide.Side1);
              }
            }
          }
          else
          {
            // A change that is not an insert and leaves a value of 0 or less counts as clearing
            // the link.
            if (e.NewValue <= 0)
              _Inst.MasterRelations.DeleteRelations(1346, RelationSide.Side1);
          }
          break;
      }
    }

    private void _UpdateAfterEvent(object sender, UpdateEventArgs e)
    {
      // The inner join returns no row when the organization has no uda_organizace record, and then
      // nothing is changed. A null setting reads as "N".
      string sql = $"select top 1 isnull(uda.splatnost_nastaveni,'N') splatnost_nastaveni, fh.stav from lcs.faktura_vydana_hlavicka fh join lcs.uda_organizace uda on uda.cislo_subjektu = fh.organizace where fh.cislo_subjektu= {Format.ToSql(_Inst.RecordNumber)}";
      var dataRow = VD.VD.SqlSelect_RetrieveDataRow(sql);
      if (dataRow != null)
      {
        string splatnostNast = Datastore.GetItemString(dataRow, "splatnost_nastaveni", "N"),
          stav = Datastore.GetItemString(dataRow, "stav");
        if (splatnostNast == "A" && stav == "0")
        {
          // Adds two months to datum_duzp, then subtracts its day number. Example: 15 Jan becomes
          // 15 Mar, and minus 15 days gives the last day of February.
          sql = $"update lcs.faktura_vydana_hlavicka  set datum_splatnosti = dateadd(day,-day(datum_duzp),dateadd(month,2,datum_duzp)) where cislo_subjektu = {Format.ToSql(_Inst.RecordNumber)}";
          SqlSelect.ExecuteNonQuery(sql);
        }
      }
    }
  }
}
