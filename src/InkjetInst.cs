/*
 * Declares two instance classes that add nothing to NrsInstance.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
	internal class InkjetInst : NrsInstance
	{
	}
	
	internal class InkjetMediumInst : NrsInstance
	{
	}
}
