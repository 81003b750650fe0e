namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance třídy "Konfigurace obsahu předkalkulace"
    /// </summary>
    public class PredkalkulaceConfigInst : Noris.Srv.NrsInstance
    {
         /// <summary>
         /// Runs only the NrsInstance base constructor; this class declares no state.
         /// </summary>
         public PredkalkulaceConfigInst()
         { 
         }
    }
}
