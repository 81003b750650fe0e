using System;
using Noris.Srv.Application;
using Noris.Srv;

namespace Noris.Cyvelin.Synebex
{
	/// <summary>
	/// Třídá Útvar výrobní etapy.
	/// </summary>
	internal class UtvarVyrobniEtapyInst : NrsInstance
	{
		/// <summary>
		/// A public constant, so the class number is available without an instance.
		/// </summary>
		public const Int32 CisloTridy = 22326;
	}
}
