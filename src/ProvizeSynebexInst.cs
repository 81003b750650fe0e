using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Třída Účetní provize Synebex
	/// </summary>
	public class ProvizeSynebexInst : NrsInstance
	{
	}
}
