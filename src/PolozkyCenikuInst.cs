/*
 * Record instance for the price-list class, adding no behaviour to its base.
 */
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Instance třídy "Ceník"
	/// </summary>
	public class PolozkyCenikuInst : Noris.Srv.NrsInstance
	{
		#region Helper methods
        public PolozkyCenikuInst()
        { 
        }
		#endregion Helper methods
	}
}
