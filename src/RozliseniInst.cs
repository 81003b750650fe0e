using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
    /// <summary>
    /// Instance RozliseniInst
    /// </summary>
    public class RozliseniInst : NrsInstance
	{
    }
}
