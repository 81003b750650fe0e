/*
 * For relation 22854 only, adds a filter on lcs.organizace.cislo_subjektu to the relation's
 * browse. The condition is built by GlobalsIntern.GetSqlProSkupinu from that column and 22002.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  public class ProofTableInst : NrsInstance
  {
    protected override void RelationFill(RelationFillEventArgs e)
    {
      switch (e.RelationData.RelationNumber)
      {
        case 22854:
          e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.organizace.cislo_subjektu", GlobalsIntern.GetSqlProSkupinu("lcs.organizace.cislo_subjektu", 22002));
          break;
      }
    }
  }
}
