using Noris.Srv;
using static Noris.UI.DataForm;
using Noris.Repo;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Synebex
{
  /// <summary>
  /// Instance pro třídu Barva
  /// </summary>
  public class BarvaInst : NrsInstance
  {
    
  }
}
