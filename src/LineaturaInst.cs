/*
 * Declares an instance class deriving from NrsInstance that adds nothing beyond an empty public
 * constructor.
 */
using Noris.LCS.Base;
using Noris.LCS.CisSlov;
using Noris.LCS.CisSlov.Servers;
using Noris.LCS.DbServer;
using Noris.LCS.SchemaORG;
using Noris.Srv;
using Noris.Srv.Extensions;
using Noris.Srv.Subjekt;

namespace Noris.Cyvelin.Synebex
{
	public class LineaturaInst : NrsInstance
	{
		public LineaturaInst()
		{
		}
	}
}
