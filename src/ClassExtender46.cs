/*
 * Class extender that, once registered on an instance, watches relation changes. When relation
 * 3388 is inserted and the new parent belongs to class 347, it copies the parent's utvar1 into the
 * current row's utvar and that record's reference name into utvar_refer. Deletions, other
 * relations and other parent classes leave the row unchanged. The instance is held weakly, so the
 * extender does not keep it alive.
 */
using Noris.Repo;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Synebex
{
  /*
   * Rozšíření třídy Ceník
   */
  class ClassExtender46 : INrsClassExtender
  {
    WeakReference<NrsInstance> _InstWeakReference;
    NrsInstance _Inst
    {
      get
      {
        NrsInstance inst;
        // Returns null once the instance has been collected.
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
      }
    }

    private void _Inst_RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
    {
      switch (e.RelationData.RelationNumber)
      {
        case 3388: //je nad třídou Ceník
          if (e.InsertMode)
          {
            var parentClass = SqlSelect.GetClassNumber(e.NewValue);
            var parentRecord = e.NewValue;
            int udatId = 0;
            switch (parentClass)
            {
              case 347: //Bublina zboží
                udatId = SqlSelect.GetAttributeInt32(parentClass, parentRecord, "utvar1");
                break;
            }
            // udatId stays 0 for any parent class other than 347, or when utvar1 is unset, and
            // then nothing is written.
            if (udatId > 0)
            {
              string name, type;
              SqlSelect.GetRefName(udatId, out name, out type);
              e.ActualDs.SetItem<int>(e.ActualRow, "utvar", udatId);
              e.ActualDs.SetItem<string>(e.ActualRow, "utvar_refer", name);
            }
          }
          break;
      }
    }
  }
}
