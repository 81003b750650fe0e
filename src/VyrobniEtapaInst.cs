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
	public class VyrobniEtapaInst : NrsInstance
	{
		protected override void CheckBeforeUpdate(UpdateEventArgs ea)
		{
			int poradi = Master.GetItemInt32(0, "poradi", 0);

			// Zero, which is also the default when the value is missing, and negative values pass.
			// For example, 5 or 100 raise the error.
			if(poradi > 0 && (poradi < 10 || poradi > 99))
				Message.Error("Pořadí může nabývat pouze hodnot z rozmezí 10-99.");
		}

		public VyrobniEtapaInst()
		{
		}
	}
}
