using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>Instance třídy Sledování (22302): převzetí a ukončení operace zakázky pracovníkem.</summary>
    public class SledovaniInst : NrsInstance
    {
    }
}
