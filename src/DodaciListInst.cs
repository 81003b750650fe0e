using Noris.UI.Window;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
  /// <summary>
  /// Instance pro třídu Dodací list
  /// </summary>
  public class DodaciListInst : NrsInstance
  {
    /// <summary>
    /// Třída
    /// </summary>
    public const int CisloTridy = 22397;
    /// <summary>
    /// Pořadač
    /// </summary>
    public const int CisloPoradace = 22363;

    /// <summary>
    /// Reakce na událost nastavení parametrů okna
    /// </summary>
    /// <param name="e">Argumenty události nastavení parametrů okna</param>
    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      // Only detail windows get the relation tab page; other window types are left unchanged.
      if (e.Type == WindowType.Detail)
      {
        int instId = 0;
        if (e.FormData.Instance != null)
          instId = 23672; //Stránka se vztahovými badgi
        // With no record loaded instId stays 0, so the tab page is not set. A relation that does
        // not exist is also skipped.
        if (instId > 0)
        {
          // Pokud pozadovany vztah existuje, priradim jeho zaznamy do parametru TabPageRelationInstanceId
          if (Noris.Repo.Relations.Exists(instId))
            e.FormData.TabPageRelationInstanceId = new RelationInstanceId((int)instId, RelationSide.Side2, DbVolumeType.User);
        }
      }
    }
  }
}
