/*
 * Replaces the code table of the mindot field with the one from
 * GlobalsIntern.GetCodeTableForMinDot. Other fields keep their defaults.
 */
using Noris.Srv;
using static Noris.UI.DataForm;

namespace Noris.Cyvelin.Synebex
{
  internal class RastrInst : NrsInstance
  {
    protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
    {
      switch (e.ActualItem)
      {
        case "mindot":
          e.CodeTable = GlobalsIntern.GetCodeTableForMinDot();
          break;
      }

    }
  }
}
