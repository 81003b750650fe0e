/*
 * Fills the code table of the kod field with two selectable entries, P and N. Any other field
 * keeps its default code table.
 */
using Noris.Srv;
using static Noris.UI.DataForm;

namespace Noris.Cyvelin.Synebex
{
  public class CeatpdInst : NrsInstance
  {
    protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
    {
      switch (e.ActualItem)
      {
        case "kod":
          e.CodeTable.AddCodeTableItem("P", "Pracovní", true);
          e.CodeTable.AddCodeTableItem("N", "Nepracovni", true);
          break;
      }
      
    }
  }
}
